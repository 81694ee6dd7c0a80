// Stand-in for Xamarin.Forms, written from this project's calls: BindingBase, Binding, IValueConverter and the
// expression that keeps a bound property in step with its source.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        /// <summary>
        /// Mode and StringFormat are plain properties here. Xamarin.Forms throws
        /// InvalidOperationException when either is changed on a binding that has already been
        /// applied to a target.
        /// </summary>
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        /// <summary>
        /// Path, Converter, ConverterParameter and Source can be changed at any time here.
        /// Xamarin.Forms rejects such changes once the binding is applied. Here a change has no
        /// effect until the binding is applied again.
        /// </summary>
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    // One binding applied to one target property: follows INotifyPropertyChanged along the path.
    internal sealed class BindingExpression
    {
        readonly BindingBase _binding;
        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly List<KeyValuePair<INotifyPropertyChanged, string>> _subscribed = new List<KeyValuePair<INotifyPropertyChanged, string>>();
        object _leafObject;
        PropertyInfo _leafProperty;
        bool _applying;

        public BindingExpression(BindingBase binding, BindableObject target, BindableProperty property)
        {
            _binding = binding;
            _target = target;
            _property = property;
        }

        BindingMode RealMode
        {
            get { return _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode; }
        }

        Binding AsBinding
        {
            get { return _binding as Binding; }
        }

        object Source
        {
            get
            {
                var b = AsBinding;
                return b != null && b.Source != null ? b.Source : _target.BindingContext;
            }
        }

        /// <summary>
        /// Paths are split only on dots, and FindProperty skips indexed properties. Xamarin.Forms
        /// resolves a segment such as Items[0] through the indexer. Here that segment matches no
        /// property, so Apply gives the target the property's default.
        /// </summary>
        static string[] SplitPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == Binding.SelfPath)
                return new string[0];
            return path.Trim().Split('.');
        }

        // Walks the path; returns false when it cannot be followed to the end.
        bool Resolve(out object value)
        {
            Unsubscribe();
            _leafObject = null;
            _leafProperty = null;
            value = null;
            object current = Source;
            var parts = SplitPath(AsBinding?.Path);
            bool subscribe = RealMode != BindingMode.OneTime;
            for (int i = 0; i < parts.Length; i++)
            {
                if (current == null)
                    return false;
                if (subscribe && current is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged += OnSourceChanged;
                    _subscribed.Add(new KeyValuePair<INotifyPropertyChanged, string>(npc, parts[i].Trim()));
                }
                var prop = FindProperty(current.GetType(), parts[i]);
                if (prop == null)
                    return false;
                if (i == parts.Length - 1)
                {
                    _leafObject = current;
                    _leafProperty = prop;
                }
                if (!prop.CanRead)
                    return false;
                current = prop.GetValue(current);
            }
            if (parts.Length == 0 && current == null && AsBinding?.Source == null && _target.BindingContext == null)
                return false;
            value = current;
            return true;
        }

        // The most derived public property of that name (a property hidden with 'new' appears twice).
        static PropertyInfo FindProperty(Type type, string name)
        {
            name = name.Trim();
            for (var t = type; t != null; t = t.BaseType)
            {
                var prop = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (prop != null && prop.GetIndexParameters().Length == 0)
                    return prop;
            }
            return null;
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var pair in _subscribed)
            {
                if (ReferenceEquals(pair.Key, sender) && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == pair.Value))
                {
                    Apply();
                    return;
                }
            }
        }

        public void Apply()
        {
            if (_applying)
                return;
            object value;
            bool ok = Resolve(out value);
            if (RealMode == BindingMode.OneWayToSource)
            {
                if (ok)
                    WriteBack(_target.GetValue(_property));
                return;
            }
            if (!ok)
                value = _property.DefaultValue;
            else
            {
                var b = AsBinding;
                if (b?.Converter != null)
                    value = b.Converter.Convert(value, _property.ReturnType, b.ConverterParameter, CultureInfo.CurrentUICulture);
                if (_binding.StringFormat != null && value != BindableProperty.UnsetValue)
                    value = string.Format(CultureInfo.CurrentUICulture, _binding.StringFormat, value);
            }
            if (value == BindableProperty.UnsetValue)
                value = _property.DefaultValue;
            _applying = true;
            try
            {
                _target.SetValueCore(_property, value, true);
            }
            finally
            {
                _applying = false;
            }
        }

        // A target change goes back to the source for TwoWay and OneWayToSource bindings.
        public void WriteBack(object value)
        {
            var mode = RealMode;
            if (_applying || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource))
                return;
            if (_leafObject == null || _leafProperty == null || !_leafProperty.CanWrite)
                return;
            var b = AsBinding;
            if (b?.Converter != null)
                value = b.Converter.ConvertBack(value, _leafProperty.PropertyType, b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == BindableProperty.UnsetValue)
                return;
            _applying = true;
            try
            {
                _leafProperty.SetValue(_leafObject, TypeConversion.ConvertTo(value, _leafProperty.PropertyType));
            }
            finally
            {
                _applying = false;
            }
        }

        void Unsubscribe()
        {
            foreach (var pair in _subscribed)
                pair.Key.PropertyChanged -= OnSourceChanged;
            _subscribed.Clear();
        }

        public void Unapply()
        {
            Unsubscribe();
            _leafObject = null;
            _leafProperty = null;
        }

        // Used by DataTrigger: the bound value without a target property.
        internal static object Evaluate(BindingBase binding, object context)
        {
            var b = binding as Binding;
            object current = b != null && b.Source != null ? b.Source : context;
            foreach (var part in SplitPath(b?.Path))
            {
                if (current == null)
                    return null;
                var prop = FindProperty(current.GetType(), part);
                if (prop == null)
                    return null;
                current = prop.GetValue(current);
            }
            if (b?.Converter != null)
                current = b.Converter.Convert(current, typeof(object), b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (binding.StringFormat != null)
                current = string.Format(CultureInfo.CurrentUICulture, binding.StringFormat, current);
            return current;
        }

        // Subscribes to every INotifyPropertyChanged along the path, so the caller hears about changes.
        internal static List<INotifyPropertyChanged> Watch(BindingBase binding, object context, PropertyChangedEventHandler handler)
        {
            var list = new List<INotifyPropertyChanged>();
            var b = binding as Binding;
            object current = b != null && b.Source != null ? b.Source : context;
            foreach (var part in SplitPath(b?.Path))
            {
                if (current == null)
                    break;
                if (current is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged += handler;
                    list.Add(npc);
                }
                var prop = FindProperty(current.GetType(), part);
                current = prop?.GetValue(current);
            }
            return list;
        }
    }

    // Value conversions between a source value and a property type (numbers, strings, enums, implicit operators).
    internal static class TypeConversion
    {
        public static object ConvertTo(object value, Type type)
        {
            if (type == null || type == typeof(object))
                return value;
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            var valueType = value.GetType();
            if (target.IsAssignableFrom(valueType))
                return value;
            var op = FindImplicit(target, valueType, target) ?? FindImplicit(valueType, valueType, target);
            if (op != null)
                return op.Invoke(null, new[] { value });
            if (target == typeof(string))
                return System.Convert.ToString(value, CultureInfo.CurrentUICulture);
            try
            {
                if (target.IsEnum)
                    return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return type.IsValueType ? Activator.CreateInstance(target) : null;
            }
            return value;
        }

        static MethodInfo FindImplicit(Type owner, Type from, Type to)
        {
            foreach (var m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && to.IsAssignableFrom(m.ReturnType))
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from))
                        return m;
                }
            }
            return null;
        }
    }
}
