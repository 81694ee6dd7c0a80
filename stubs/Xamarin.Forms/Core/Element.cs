// Stand-in for Xamarin.Forms, written from this project's calls: Element (parent, logical children, name scope),
// NavigableElement and NameScopeExtensions.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class Element : BindableObject
    {
        static readonly IReadOnlyList<Element> NoChildren = new Element[0];
        Element _parent;

        public static readonly BindableProperty StyleIdProperty =
            BindableProperty.Create(nameof(StyleId), typeof(string), typeof(Element), null);

        // Set by the XAML loader on the root of each loaded file and on each template root.
        internal Dictionary<string, object> NameScope;

        public Element Parent
        {
            get { return _parent; }
            set
            {
                if (ReferenceEquals(_parent, value))
                    return;
                OnPropertyChanging(nameof(Parent));
                _parent = value;
                if (value != null)
                    SetInheritedBindingContext(value.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        public string StyleId
        {
            get { return (string)GetValue(StyleIdProperty); }
            set { SetValue(StyleIdProperty, value); }
        }

        public string ClassId { get; set; }

        // Children for tree walks (screen printing, BindingContext propagation, name lookup).
        public virtual IReadOnlyList<Element> LogicalChildren
        {
            get { return NoChildren; }
        }

        // Elements that take this element's BindingContext without being logical children
        // (gesture recognizers, toolbar items, context actions...).
        internal virtual IEnumerable<Element> ContextChildren
        {
            get { return NoChildren; }
        }

        internal override void PropagateBindingContext()
        {
            var context = BindingContext;
            foreach (var child in new List<Element>(LogicalChildren))
                child?.SetInheritedBindingContext(context);
            foreach (var child in new List<Element>(ContextChildren))
                child?.SetInheritedBindingContext(context);
        }

        // Looks in this element's name scope, then up the parents.
        public object FindByName(string name)
        {
            for (var element = this; element != null; element = element.Parent)
            {
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return null;
        }

        protected virtual void OnParentSet()
        {
        }

        // For containers: adopts a child (Parent, so BindingContext flows down).
        internal void AdoptChild(Element child)
        {
            if (child == null)
                return;
            child.Parent = this;
        }

        internal void ReleaseChild(Element child)
        {
            if (child == null)
                return;
            if (ReferenceEquals(child.Parent, this))
                child.Parent = null;
        }
    }

    public class NavigableElement : Element
    {
        public static readonly BindableProperty StyleProperty =
            BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement), null,
                propertyChanged: (b, o, n) => Style.Switch(b, (Style)o, (Style)n));

        INavigation _navigation;

        public INavigation Navigation
        {
            get { return _navigation ?? (_navigation = new NavigationProxy(this)); }
        }

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return (T)element.FindByName(name);
        }
    }
}
