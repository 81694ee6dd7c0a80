// Stand-in for Xamarin.Forms, written from this project's calls: Layout, Layout<T> (Children that parent their
// items), StackLayout, TemplatedView, ContentView, Frame and ScrollView. No measuring, no drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness),
                defaultValueCreator: b => ((Layout)b).CreateDefaultPadding());

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        internal virtual Thickness CreateDefaultPadding()
        {
            return default(Thickness);
        }

        // Parents a single content view (ContentView, ScrollView, Frame).
        internal static void SwapContent(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (Layout)bindable;
            layout.ReleaseChild(oldValue as Element);
            layout.AdoptChild(newValue as Element);
        }

        internal static IReadOnlyList<Element> Single(Element child)
        {
            return child == null ? new Element[0] : new[] { child };
        }
    }

    // A layout's children: adding sets Parent (so BindingContext flows), removing clears it.
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element _owner;

        internal ElementCollection(Element owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _owner.AdoptChild(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            _owner.ReleaseChild(old);
            _owner.AdoptChild(item);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            _owner.ReleaseChild(old);
        }

        protected override void ClearItems()
        {
            var old = new List<T>(this);
            base.ClearItems();
            foreach (var item in old)
                _owner.ReleaseChild(item);
        }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> _children;

        protected Layout()
        {
            _children = CreateChildren();
        }

        internal virtual ElementCollection<T> CreateChildren()
        {
            return new ElementCollection<T>(this);
        }

        public IList<T> Children
        {
            get { return _children; }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return _children; }
        }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty =
            BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation
        {
            get { return (StackOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }
    }

    /// <summary>
    /// Empty in this stub; the TemplatedView in Xamarin.Forms carries ControlTemplate support,
    /// which nothing here provides.
    /// </summary>
    public class TemplatedView : Layout
    {
    }

    [ContentProperty("Content")]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null, propertyChanged: SwapContent);

        public View Content
        {
            get { return (View)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return Single(Content); }
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty =
            BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);

        internal override Thickness CreateDefaultPadding()
        {
            return new Thickness(20);
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public bool HasShadow
        {
            get { return (bool)GetValue(HasShadowProperty); }
            set { SetValue(HasShadowProperty, value); }
        }

        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }

    /// <summary>
    /// Only Content is modelled here; the ScrollView in Xamarin.Forms also has Orientation,
    /// ScrollX, ScrollY and ScrollToAsync, which this stub lacks.
    /// </summary>
    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null, propertyChanged: SwapContent);

        public View Content
        {
            get { return (View)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return Single(Content); }
        }
    }
}
