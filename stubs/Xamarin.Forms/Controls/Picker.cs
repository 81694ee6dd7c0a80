// Stand-in for Xamarin.Forms, written from this project's calls: Picker. Items, ItemsSource, SelectedIndex and
// SelectedItem stay consistent as in the real library; the console's `pick` sets SelectedIndex.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
    public class Picker : View
    {
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Picker), Color.Default);
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker), null,
                propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
                coerceValue: (b, v) => ((Picker)b).ClampIndex((int)v),
                propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));

        readonly ObservableCollection<string> _items = new ObservableCollection<string>();
        BindingBase _itemDisplayBinding;
        bool _resetting;

        public Picker()
        {
            _items.CollectionChanged += (sender, e) =>
            {
                if (_resetting)
                    return;
                var oldIndex = SelectedIndex;
                SelectedIndex = ClampIndex(oldIndex);
                if (SelectedIndex == oldIndex)
                    UpdateSelectedItem();
            };
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        // With an ItemsSource, the display strings of its items.
        public IList<string> Items
        {
            // Items stays writable while ItemsSource is set, and the next rebuild from ItemsSource
            // overwrites any such edit; Xamarin.Forms locks Items in that case and throws
            // InvalidOperationException on an edit.
            get { return _items; }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public BindingBase ItemDisplayBinding
        {
            get { return _itemDisplayBinding; }
            set
            {
                if (ReferenceEquals(_itemDisplayBinding, value))
                    return;
                _itemDisplayBinding = value;
                ResetItems();
            }
        }

        public event EventHandler SelectedIndexChanged;

        int ClampIndex(int index)
        {
            return Math.Max(-1, Math.Min(index, _items.Count - 1));
        }

        string GetDisplayMember(object item)
        {
            if (_itemDisplayBinding == null)
                return item?.ToString();
            return BindingExpression.Evaluate(_itemDisplayBinding, item)?.ToString();
        }

        void OnItemsSourceChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnItemsSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnItemsSourceCollectionChanged;
            if (newValue == null)
                _items.Clear();
            else
                ResetItems();
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ResetItems();
        }

        // Rebuilds Items from ItemsSource, then keeps the index in range and the item in step.
        void ResetItems()
        {
            if (ItemsSource == null)
                return;
            _resetting = true;
            try
            {
                _items.Clear();
                foreach (var item in ItemsSource)
                    _items.Add(GetDisplayMember(item));
            }
            finally
            {
                _resetting = false;
            }
            var oldIndex = SelectedIndex;
            SelectedIndex = ClampIndex(oldIndex);
            if (SelectedIndex == oldIndex)
                UpdateSelectedItem();
        }

        void OnSelectedIndexChanged()
        {
            UpdateSelectedItem();
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void UpdateSelectedItem()
        {
            var index = SelectedIndex;
            if (index < 0)
                SelectedItem = null;
            else if (ItemsSource != null)
                SelectedItem = index < ItemsSource.Count ? ItemsSource[index] : null;
            else
                SelectedItem = _items[index];
        }

        void OnSelectedItemChanged(object item)
        {
            SelectedIndex = ItemsSource != null ? ItemsSource.IndexOf(item) : _items.IndexOf(item as string);
        }
    }
}
