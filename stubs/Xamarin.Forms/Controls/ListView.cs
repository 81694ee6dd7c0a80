// Stand-in for Xamarin.Forms, written from this project's calls: ItemsView<TVisual> and ListView. The list really
// builds a cell for each item (and each group header) and keeps them in step with the items; the console prints
// RealizedCells and taps them through NotifyRowTapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
                propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsChanged(true));
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
                propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsChanged(false));

        internal ItemsView()
        {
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

        // keep: the items' existing visuals may stay (only the source changed).
        internal abstract void OnItemsChanged(bool keep);
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
        {
            SelectedItem = selectedItem;
            SelectedItemIndex = selectedItemIndex;
        }

        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item, int itemIndex)
        {
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty IsGroupingEnabledProperty =
            BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
                propertyChanged: (b, o, n) => ((ListView)b).OnItemsChanged(false));
        public static readonly BindableProperty GroupHeaderTemplateProperty =
            BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
                propertyChanged: (b, o, n) => ((ListView)b).OnItemsChanged(false));
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null, propertyChanged: SwapChild);
        public static readonly BindableProperty FooterProperty =
            BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null, propertyChanged: SwapChild);
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
                propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty IsPullToRefreshEnabledProperty =
            BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty HasUnevenRowsProperty =
            BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty SeparatorVisibilityProperty =
            BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);

        readonly ItemsRealizer _realizer;
        BindingBase _groupDisplayBinding;

        public ListView() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        public ListView(ListViewCachingStrategy cachingStrategy)
        {
            CachingStrategy = cachingStrategy;
            _realizer = new ItemsRealizer(this, CreateCell, (element, shown) =>
            {
                if (shown)
                    ((Cell)element).SendAppearing();
                else
                    ((Cell)element).SendDisappearing();
            });
        }

        /// <summary>
        /// Only stored. Cells are made once per item and kept the same way under every strategy,
        /// whereas in Xamarin.Forms RecycleElement reuses cells for other items as rows scroll.
        /// </summary>
        public ListViewCachingStrategy CachingStrategy { get; }

        public bool IsGroupingEnabled
        {
            get { return (bool)GetValue(IsGroupingEnabledProperty); }
            set { SetValue(IsGroupingEnabledProperty, value); }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get { return (DataTemplate)GetValue(GroupHeaderTemplateProperty); }
            set { SetValue(GroupHeaderTemplateProperty, value); }
        }

        public BindingBase GroupDisplayBinding
        {
            get { return _groupDisplayBinding; }
            set
            {
                if (ReferenceEquals(_groupDisplayBinding, value))
                    return;
                _groupDisplayBinding = value;
                OnItemsChanged(false);
            }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public object Footer
        {
            get { return GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsPullToRefreshEnabled
        {
            get { return (bool)GetValue(IsPullToRefreshEnabledProperty); }
            set { SetValue(IsPullToRefreshEnabledProperty, value); }
        }

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public ICommand RefreshCommand
        {
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

        public bool HasUnevenRows
        {
            get { return (bool)GetValue(HasUnevenRowsProperty); }
            set { SetValue(HasUnevenRowsProperty, value); }
        }

        public int RowHeight
        {
            get { return (int)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public Color SeparatorColor
        {
            get { return (Color)GetValue(SeparatorColorProperty); }
            set { SetValue(SeparatorColorProperty, value); }
        }

        public SeparatorVisibility SeparatorVisibility
        {
            get { return (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); }
            set { SetValue(SeparatorVisibilityProperty, value); }
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler Refreshing;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;

        // The console's slide on a list: scrolled until item number index (from 0) shows.
        internal void SendItemAppearing(int index)
        {
            var cells = new List<Cell>(RealizedCells).FindAll(c => !c.IsGroupHeader);
            if (index >= 0 && index < cells.Count)
                ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(cells[index].BindingContext, index));
        }

        // The cells in list order: for grouped lists each group's header cell (Cell.IsGroupHeader) before its items.
        internal IReadOnlyList<Cell> RealizedCells
        {
            get { return _realizer.Elements.ConvertAll(e => (Cell)e); }
        }

        // Header view, cells, footer view: for BindingContext, name lookup and the console's tree walk.
        public override IReadOnlyList<Element> LogicalChildren
        {
            get
            {
                var children = new List<Element>();
                if (Header is Element header)
                    children.Add(header);
                children.AddRange(_realizer.Elements);
                if (Footer is Element footer)
                    children.Add(footer);
                return children;
            }
        }

        public void BeginRefresh()
        {
            IsRefreshing = true;
        }

        public void EndRefresh()
        {
            IsRefreshing = false;
        }

        // Nothing is drawn, so there is nothing to scroll.
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated)
        {
        }

        // The console's pull to refresh.
        internal void SendRefreshing()
        {
            if (!IsPullToRefreshEnabled)
                return;
            IsRefreshing = true;
            var command = RefreshCommand;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        // The console's tap on a cell: the cell's Tapped, then (for an item) SelectedItem/ItemSelected and ItemTapped.
        internal void NotifyRowTapped(Cell cell)
        {
            cell.SendTapped();
            if (cell.IsGroupHeader)
                return;
            var item = cell.BindingContext;
            SelectedItem = item;
            int index;
            var group = _realizer.GroupOf(item, out index);
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item, index));
        }

        internal void NotifyItemTapped(object item)
        {
            var cell = _realizer.ElementOf(item) as Cell;
            if (cell != null)
                NotifyRowTapped(cell);
        }

        internal override void OnItemsChanged(bool keep)
        {
            // Makes a cell for every item and group header at once, so SendAppearing runs for all
            // of them right away. In Xamarin.Forms, a ListView's cells are made and appear as the
            // platform shows rows.
            _realizer?.Update(ItemsSource, IsGroupingEnabled, keep);
        }

        Element CreateCell(object item, bool isHeader)
        {
            var template = isHeader ? GroupHeaderTemplate : ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            Cell cell;
            if (template != null)
                cell = (Cell)template.CreateContent();
            else if (isHeader && _groupDisplayBinding != null)
            {
                var textCell = new TextCell();
                textCell.SetBinding(TextCell.TextProperty, _groupDisplayBinding);
                cell = textCell;
            }
            else
                cell = new TextCell { Text = item?.ToString() };
            cell.IsGroupHeader = isHeader;
            return cell;
        }

        void OnSelectedItemChanged(object item)
        {
            int index;
            _realizer.GroupOf(item, out index);
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }

        static void SwapChild(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (ListView)bindable;
            list.ReleaseChild(oldValue as Element);
            list.AdoptChild(newValue as Element);
        }
    }
}
