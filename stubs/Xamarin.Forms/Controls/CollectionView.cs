// Stand-in for Xamarin.Forms, written from this project's calls: ItemsView, StructuredItemsView,
// SelectableItemsView, GroupableItemsView, CollectionView and the items layouts. One view is built per item
// from ItemTemplate; the console prints RealizedItems and selects through NotifyItemTapped.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    /// <summary>
    /// Item views build one child view per item, each from ItemTemplate or from the template a
    /// DataTemplateSelector picks for that item. Selection works by a tap setting SelectedItem,
    /// which raises SelectionChanged with one-item lists.
    /// </summary>
    public interface IItemsLayout
    {
    }

    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(ItemsLayoutOrientation), typeof(ItemsLayout), ItemsLayoutOrientation.Vertical);

        protected ItemsLayout(ItemsLayoutOrientation orientation)
        {
            Orientation = orientation;
        }

        public ItemsLayoutOrientation Orientation
        {
            get { return (ItemsLayoutOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation)
        {
        }
    }

    public class GridItemsLayout : ItemsLayout
    {
        public static readonly BindableProperty SpanProperty =
            BindableProperty.Create(nameof(Span), typeof(int), typeof(GridItemsLayout), 1);

        // XAML writes <GridItemsLayout Orientation="..." Span="..."/>: both are settable here.
        public GridItemsLayout() : base(ItemsLayoutOrientation.Vertical)
        {
        }

        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation)
        {
        }

        /// <summary>
        /// Any int is stored, while Xamarin.Forms rejects a span below 1.
        /// </summary>
        public int Span
        {
            get { return (int)GetValue(SpanProperty); }
            set { SetValue(SpanProperty, value); }
        }
    }

    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public int FirstVisibleItemIndex { get; set; }
        public int CenterItemIndex { get; set; }
        public int LastVisibleItemIndex { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object previousSelection, object currentSelection)
        {
            PreviousSelection = previousSelection == null ? new object[0] : new[] { previousSelection };
            CurrentSelection = currentSelection == null ? new object[0] : new[] { currentSelection };
        }

        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
                propertyChanged: (b, o, n) => ((ItemsView)b).Realize(true));
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
                propertyChanged: (b, o, n) => ((ItemsView)b).Realize(false));

        readonly ItemsRealizer _realizer;

        internal ItemsView()
        {
            _realizer = new ItemsRealizer(this, CreateItemView, (element, shown) => { });
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;

        // One view per item, in order.
        internal IReadOnlyList<View> RealizedItems
        {
            get { return _realizer.Elements.ConvertAll(e => (View)e); }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return _realizer.Elements; }
        }

        // The console's swipe: the item at index becomes the centre one.
        internal void SendScrolled(int centerItemIndex)
        {
            // The first, centre and last visible indexes are all the same one index here, whereas
            // a real scroll in Xamarin.Forms reports a range of visible items.
            Scrolled?.Invoke(this, new ItemsViewScrolledEventArgs
            {
                FirstVisibleItemIndex = centerItemIndex,
                CenterItemIndex = centerItemIndex,
                LastVisibleItemIndex = centerItemIndex
            });
        }

        // The console's tap on an item (selection in SelectableItemsView).
        internal virtual void NotifyItemTapped(object item)
        {
        }

        void Realize(bool keep)
        {
            _realizer?.Update(ItemsSource, false, keep);
        }

        Element CreateItemView(object item, bool isHeader)
        {
            var template = ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            return template == null ? new Label { Text = item?.ToString() } : (View)template.CreateContent();
        }
    }

    public class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty ItemsLayoutProperty =
            BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(StructuredItemsView), null,
                defaultValueCreator: b => new LinearItemsLayout(ItemsLayoutOrientation.Vertical));

        public IItemsLayout ItemsLayout
        {
            get { return (IItemsLayout)GetValue(ItemsLayoutProperty); }
            set { SetValue(ItemsLayoutProperty, value); }
        }
    }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SelectableItemsView)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(o, n)));

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        internal override void NotifyItemTapped(object item)
        {
            // Multiple mode also sets the single SelectedItem here, as there is no SelectedItems;
            // Xamarin.Forms keeps a multiple selection in SelectedItems.
            if (SelectionMode != SelectionMode.None)
                SelectedItem = item;
        }
    }

    public class GroupableItemsView : SelectableItemsView
    {
    }

    public class CollectionView : GroupableItemsView
    {
    }
}
