// Stand-in for Xamarin.Forms, written from this project's calls: TableView, TableRoot, TableSection and
// TableSectionBase. The cells of every section are the table's children (Parent, BindingContext).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
    public abstract class TableSectionBase : BindableObject
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(TableSectionBase), null);

        protected TableSectionBase()
        {
        }

        protected TableSectionBase(string title)
        {
            Title = title;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }

    public abstract class TableSectionBase<T> : TableSectionBase, IList<T>, INotifyCollectionChanged where T : BindableObject
    {
        readonly ObservableCollection<T> _children = new ObservableCollection<T>();

        protected TableSectionBase()
        {
            _children.CollectionChanged += (sender, e) => CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// A null title is stored as is for sections and roots alike, while Xamarin.Forms throws
        /// ArgumentNullException for it.
        /// </summary>
        protected TableSectionBase(string title) : this()
        {
            Title = title;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public T this[int index]
        {
            get { return _children[index]; }
            set { _children[index] = value; }
        }

        public int Count
        {
            get { return _children.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            _children.Add(item);
        }

        public void Clear()
        {
            _children.Clear();
        }

        public bool Contains(T item)
        {
            return _children.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _children.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return _children.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _children.Insert(index, item);
        }

        public bool Remove(T item)
        {
            return _children.Remove(item);
        }

        public void RemoveAt(int index)
        {
            _children.RemoveAt(index);
        }
    }

    public sealed class TableSection : TableSectionBase<Cell>
    {
        public TableSection()
        {
        }

        public TableSection(string title) : base(title)
        {
        }
    }

    public sealed class TableRoot : TableSectionBase<TableSection>
    {
        public TableRoot()
        {
        }

        public TableRoot(string title) : base(title)
        {
        }
    }

    [ContentProperty("Root")]
    public class TableView : View
    {
        TableRoot _root;
        readonly List<Cell> _cells = new List<Cell>();

        public TableView()
        {
            Root = new TableRoot();
        }

        public TableView(TableRoot root)
        {
            Root = root;
        }

        // The console walks Root's sections (titles) and their cells.
        public TableRoot Root
        {
            get { return _root; }
            set
            {
                if (_root != null)
                {
                    _root.CollectionChanged -= OnSectionsChanged;
                    foreach (var section in _root)
                        section.CollectionChanged -= OnCellsChanged;
                }
                _root = value;
                if (_root != null)
                {
                    _root.CollectionChanged += OnSectionsChanged;
                    foreach (var section in _root)
                        section.CollectionChanged += OnCellsChanged;
                }
                SyncCells();
            }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return _cells; }
        }

        void OnSectionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (TableSection section in e.OldItems)
                    section.CollectionChanged -= OnCellsChanged;
            if (e.NewItems != null)
                foreach (TableSection section in e.NewItems)
                    section.CollectionChanged += OnCellsChanged;
            SyncCells();
        }

        void OnCellsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncCells();
        }

        // Parents the cells now in the sections and lets go of the ones removed.
        void SyncCells()
        {
            var now = new List<Cell>();
            if (_root != null)
                foreach (var section in _root)
                    now.AddRange(section);
            foreach (var cell in _cells)
                if (!now.Contains(cell))
                    ReleaseChild(cell);
            foreach (var cell in now)
                if (!_cells.Contains(cell))
                    AdoptChild(cell);
            _cells.Clear();
            _cells.AddRange(now);
        }
    }
}
