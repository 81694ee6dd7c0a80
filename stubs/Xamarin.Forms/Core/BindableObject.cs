// Stand-in for Xamarin.Forms, written from this project's calls: BindableObject (values, bindings, change
// notification, BindingContext inheritance) and BindableObjectExtensions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);

    public class PropertyChangingEventArgs : EventArgs
    {
        public PropertyChangingEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public virtual string PropertyName { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null);

        readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        Dictionary<BindableProperty, object> _createdDefaults;
        readonly Dictionary<BindableProperty, BindingExpression> _bindings = new Dictionary<BindableProperty, BindingExpression>();
        // Properties whose current value came from a Style (a local value replaces it, a new Style may).
        internal readonly HashSet<BindableProperty> StyleSetProperties = new HashSet<BindableProperty>();
        object _inheritedContext;
        object _localContext;
        bool _hasLocalContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get { return _hasLocalContext ? _localContext : _inheritedContext; }
            set
            {
                var old = BindingContext;
                _hasLocalContext = true;
                _localContext = value;
                if (!ReferenceEquals(old, value))
                    BindingContextDidChange();
            }
        }

        internal void SetInheritedBindingContext(object value)
        {
            if (_hasLocalContext)
                return;
            var old = _inheritedContext;
            _inheritedContext = value;
            if (!ReferenceEquals(old, value))
                BindingContextDidChange();
        }

        void BindingContextDidChange()
        {
            OnPropertyChanging(nameof(BindingContext));
            foreach (var expression in new List<BindingExpression>(_bindings.Values))
                expression.Apply();
            PropagateBindingContext();
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        // Element passes the context on to its children.
        internal virtual void PropagateBindingContext()
        {
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        public object GetValue(BindableProperty property)
        {
            if (property == BindingContextProperty)
                return BindingContext;
            object value;
            if (_values.TryGetValue(property, out value))
                return value;
            if (property.DefaultValueCreator != null)
            {
                if (_createdDefaults == null)
                    _createdDefaults = new Dictionary<BindableProperty, object>();
                if (!_createdDefaults.TryGetValue(property, out value))
                    _createdDefaults[property] = value = property.DefaultValueCreator(this);
                return value;
            }
            return property.DefaultValue;
        }

        /// <summary>
        /// SetValue here leaves any binding on the property in place. In Xamarin.Forms, a local
        /// SetValue removes a OneWay or OneTime binding on that property. Here the binding stays,
        /// so a later source change overwrites the local value.
        /// </summary>
        public void SetValue(BindableProperty property, object value)
        {
            StyleSetProperties.Remove(property);
            SetValueCore(property, value, false);
        }

        public bool IsSet(BindableProperty property)
        {
            return property == BindingContextProperty ? _hasLocalContext : _values.ContainsKey(property);
        }

        /// <summary>
        /// This stub raises only the changed notifications when a value is cleared. Xamarin.Forms
        /// also invokes the property's propertyChanging delegate and raises PropertyChanging before
        /// clearing a value that differs from the default.
        /// </summary>
        public void ClearValue(BindableProperty property)
        {
            if (!_values.ContainsKey(property))
                return;
            var old = GetValue(property);
            _values.Remove(property);
            StyleSetProperties.Remove(property);
            var value = GetValue(property);
            if (!Equals(old, value))
                RaiseChanged(property, old, value);
        }

        // Sets a value from a binding, a style or a trigger (fromBinding: no write-back to the source).
        internal void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            if (property == BindingContextProperty)
            {
                BindingContext = value;
                return;
            }
            if (value == BindableProperty.UnsetValue)
                value = property.DefaultValue;
            value = TypeConversion.ConvertTo(value, property.ReturnType);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException("Value is an invalid value for " + property.PropertyName, nameof(value));
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);
            var old = GetValue(property);
            bool same = Equals(old, value) && _values.ContainsKey(property);
            if (same)
                return;
            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            _values[property] = value;
            RaiseChanged(property, old, value, fromBinding);
        }

        void RaiseChanged(BindableProperty property, object old, object value, bool fromBinding = false)
        {
            if (!fromBinding)
            {
                BindingExpression expression;
                if (_bindings.TryGetValue(property, out expression))
                    expression.WriteBack(value);
            }
            if (!Equals(old, value))
            {
                OnPropertyChanged(property.PropertyName);
                property.PropertyChanged?.Invoke(this, old, value);
            }
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            RemoveBinding(targetProperty);
            var expression = new BindingExpression(binding, this, targetProperty);
            _bindings[targetProperty] = expression;
            expression.Apply();
        }

        // The unqualified SetBinding(Property, "path") calls inside subclasses use this overload.
        public void SetBinding(BindableProperty targetProperty, string path)
        {
            SetBinding(targetProperty, new Binding(path));
        }

        public void RemoveBinding(BindableProperty property)
        {
            BindingExpression expression;
            if (_bindings.TryGetValue(property, out expression))
            {
                expression.Unapply();
                _bindings.Remove(property);
            }
        }

        internal bool HasBinding(BindableProperty property)
        {
            return _bindings.ContainsKey(property);
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
        {
            self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
        }
    }
}
