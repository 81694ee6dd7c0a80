// Stand-in for Xamarin.Forms, written from this project's calls: Style (BasedOn, setters), Setter, TriggerBase and
// DataTrigger (setters applied while the bound value matches, reverted after), ContentPropertyAttribute.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        // Values of Setter.Value in XAML come as text or as objects; text is converted to the property's type.
        internal object ValueFor(BindableObject target)
        {
            var value = Value;
            if (value is BindingBase binding)
                return BindingExpression.Evaluate(binding, target.BindingContext);
            return value;
        }
    }

    /// <summary>
    /// Only TargetType, BasedOn and Setters exist here. Xamarin.Forms' Style also has Triggers,
    /// Behaviors, Class and ApplyToDerivedTypes, and this stub applies none of them.
    /// </summary>
    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        /// <summary>
        /// A null targetType is stored as given, whereas Xamarin.Forms' Style constructor throws
        /// ArgumentNullException for it.
        /// </summary>
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }
        /// <summary>
        /// Any style is taken here, whereas Xamarin.Forms' BasedOn setter throws ArgumentException
        /// when the base style's TargetType is not assignable from this TargetType.
        /// </summary>
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        // BasedOn first, so the derived style's setters win.
        IEnumerable<Setter> AllSetters()
        {
            var chain = new List<Style>();
            for (var style = this; style != null && !chain.Contains(style); style = style.BasedOn)
                chain.Insert(0, style);
            foreach (var style in chain)
                foreach (var setter in style.Setters)
                    yield return setter;
        }

        // NavigableElement.Style changed: the old style's values go, the new one's come, local values stay.
        internal static void Switch(BindableObject target, Style oldStyle, Style newStyle)
        {
            if (oldStyle != null)
            {
                foreach (var setter in oldStyle.AllSetters())
                {
                    if (setter.Property != null && target.StyleSetProperties.Contains(setter.Property))
                    {
                        target.RemoveBinding(setter.Property);
                        target.ClearValue(setter.Property);
                    }
                }
            }
            if (newStyle == null)
                return;
            foreach (var setter in newStyle.AllSetters())
            {
                var property = setter.Property;
                if (property == null)
                    continue;
                if (target.IsSet(property) && !target.StyleSetProperties.Contains(property))
                    continue;
                if (target.HasBinding(property) && !target.StyleSetProperties.Contains(property))
                    continue;
                if (setter.Value is BindingBase binding)
                    target.SetBinding(property, binding);
                else
                    target.SetValueCore(property, setter.Value, true);
                target.StyleSetProperties.Add(property);
            }
        }
    }

    /// <summary>
    /// Unlike Xamarin.Forms' TriggerBase, this one has no EnterActions or ExitActions, so a trigger
    /// here only sets its setter values and restores them.
    /// </summary>
    [ContentProperty(nameof(Setters))]
    public abstract class TriggerBase : BindableObject
    {
        protected TriggerBase(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal abstract void AttachTo(BindableObject target);
        internal abstract void DetachFrom(BindableObject target);
        internal abstract void Refresh(BindableObject target, bool applying);

        // Reverts the triggers that no longer match before applying those that do, so that two triggers setting the
        // same property don't undo each other.
        internal static void RefreshAll(BindableObject target, IEnumerable<TriggerBase> triggers)
        {
            foreach (var trigger in triggers)
                trigger.Refresh(target, false);
            foreach (var trigger in triggers)
                trigger.Refresh(target, true);
        }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class DataTrigger : TriggerBase
    {
        sealed class TargetState
        {
            public bool Applied;
            public readonly List<KeyValuePair<BindableProperty, object>> Saved = new List<KeyValuePair<BindableProperty, object>>();
            public readonly List<BindableProperty> WereUnset = new List<BindableProperty>();
            public List<INotifyPropertyChanged> Watched = new List<INotifyPropertyChanged>();
            public PropertyChangedEventHandler Handler;
        }

        readonly Dictionary<BindableObject, TargetState> _targets = new Dictionary<BindableObject, TargetState>();

        /// <summary>
        /// Xamarin.Forms' DataTrigger has only the constructor that takes a target type; this
        /// parameterless one leaves TargetType null.
        /// </summary>
        public DataTrigger() : base(null)
        {
        }

        public DataTrigger(Type targetType) : base(targetType)
        {
        }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void AttachTo(BindableObject target)
        {
            if (_targets.ContainsKey(target))
                return;
            var state = new TargetState();
            state.Handler = (sender, e) => RefreshAll(target, (target as VisualElement)?.Triggers ?? new TriggerBase[] { this });
            _targets[target] = state;
            RefreshAll(target, new TriggerBase[] { this });
        }

        internal override void DetachFrom(BindableObject target)
        {
            TargetState state;
            if (!_targets.TryGetValue(target, out state))
                return;
            Unwatch(state);
            if (state.Applied)
                Revert(target, state);
            _targets.Remove(target);
        }

        static void Unwatch(TargetState state)
        {
            foreach (var npc in state.Watched)
                npc.PropertyChanged -= state.Handler;
            state.Watched.Clear();
        }

        internal override void Refresh(BindableObject target, bool applying)
        {
            TargetState state;
            if (!_targets.TryGetValue(target, out state) || Binding == null)
                return;
            if (!applying)
            {
                Unwatch(state);
                state.Watched = BindingExpression.Watch(Binding, target.BindingContext, state.Handler);
            }
            bool matches = Matches(BindingExpression.Evaluate(Binding, target.BindingContext));
            if (applying && matches && !state.Applied)
                Apply(target, state);
            else if (!applying && !matches && state.Applied)
                Revert(target, state);
        }

        bool Matches(object bound)
        {
            if (Value == null || bound == null)
                return Value == null && bound == null;
            return Equals(bound, TypeConversion.ConvertTo(Value, bound.GetType()));
        }

        void Apply(BindableObject target, TargetState state)
        {
            state.Applied = true;
            state.Saved.Clear();
            state.WereUnset.Clear();
            foreach (var setter in Setters)
            {
                if (setter.Property == null)
                    continue;
                if (target.IsSet(setter.Property))
                    state.Saved.Add(new KeyValuePair<BindableProperty, object>(setter.Property, target.GetValue(setter.Property)));
                else
                    state.WereUnset.Add(setter.Property);
                target.SetValueCore(setter.Property, setter.ValueFor(target), true);
            }
        }

        static void Revert(BindableObject target, TargetState state)
        {
            state.Applied = false;
            foreach (var saved in state.Saved)
                target.SetValueCore(saved.Key, saved.Value, true);
            foreach (var property in state.WereUnset)
                target.ClearValue(property);
        }
    }
}
