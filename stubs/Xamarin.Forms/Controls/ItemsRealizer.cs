// Stand-in for Xamarin.Forms, written from this project's calls: the part of ListView/CollectionView that makes one
// element per item (and one per group header) from the templates, and remakes the list when the items change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
    internal sealed class ItemsRealizer
    {
        sealed class Realized
        {
            public object Item;
            public bool IsHeader;
            public Element Element;
        }

        readonly Element _owner;
        readonly Func<object, bool, Element> _create;
        readonly Action<Element, bool> _shown;
        readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();
        List<Realized> _realized = new List<Realized>();
        IEnumerable _source;
        bool _grouped;

        // create(item, isHeader) makes the element for an item or a group; shown(element, true/false) is told when an
        // element joins or leaves the list.
        public ItemsRealizer(Element owner, Func<object, bool, Element> create, Action<Element, bool> shown)
        {
            _owner = owner;
            _create = create;
            _shown = shown;
        }

        public List<Element> Elements
        {
            get { return _realized.ConvertAll(r => r.Element); }
        }

        public bool IsHeader(Element element)
        {
            return _realized.Exists(r => r.IsHeader && ReferenceEquals(r.Element, element));
        }

        public Element ElementOf(object item)
        {
            return _realized.Find(r => !r.IsHeader && Equals(r.Item, item))?.Element;
        }

        // The group holding an item (grouped lists) and the item's index in it (or in the whole list).
        public object GroupOf(object item, out int index)
        {
            object group = null;
            index = -1;
            int i = 0;
            foreach (var r in _realized)
            {
                if (r.IsHeader)
                {
                    group = r.Item;
                    i = 0;
                    continue;
                }
                if (Equals(r.Item, item))
                {
                    index = i;
                    return group;
                }
                i++;
            }
            return null;
        }

        // Remakes the list; with keep, the elements of items still in the source are kept as they are.
        public void Update(IEnumerable source, bool grouped, bool keep)
        {
            foreach (var observable in _watched)
                observable.CollectionChanged -= OnCollectionChanged;
            _watched.Clear();
            _source = source;
            _grouped = grouped;

            var pool = new Dictionary<object, Queue<Realized>>(ReferenceEqualityComparer.Instance);
            var headerPool = new Dictionary<object, Queue<Realized>>(ReferenceEqualityComparer.Instance);
            if (keep)
            {
                foreach (var r in _realized)
                {
                    if (r.Item == null)
                        continue;
                    var target = r.IsHeader ? headerPool : pool;
                    if (!target.TryGetValue(r.Item, out var queue))
                        target[r.Item] = queue = new Queue<Realized>();
                    queue.Enqueue(r);
                }
            }
            var old = _realized;
            var realized = new List<Realized>();
            Watch(source);
            if (source != null)
            {
                foreach (var entry in source)
                {
                    if (!grouped)
                    {
                        realized.Add(Take(pool, entry, false));
                        continue;
                    }
                    realized.Add(Take(headerPool, entry, true));
                    Watch(entry as IEnumerable);
                    if (entry is IEnumerable group)
                        foreach (var item in group)
                            realized.Add(Take(pool, item, false));
                }
            }
            _realized = realized;

            var kept = new HashSet<Element>(ReferenceEqualityComparer.Instance);
            foreach (var r in realized)
                kept.Add(r.Element);
            foreach (var r in old)
            {
                if (kept.Contains(r.Element))
                    continue;
                _shown(r.Element, false);
                if (ReferenceEquals(r.Element.Parent, _owner))
                    r.Element.Parent = null;
            }
        }

        Realized Take(Dictionary<object, Queue<Realized>> pool, object item, bool isHeader)
        {
            if (item != null && pool.TryGetValue(item, out var queue) && queue.Count > 0)
                return queue.Dequeue();
            var element = _create(item, isHeader);
            element.BindingContext = item;
            element.Parent = _owner;
            _shown(element, true);
            return new Realized { Item = item, IsHeader = isHeader, Element = element };
        }

        void Watch(IEnumerable items)
        {
            if (items is INotifyCollectionChanged observable && !_watched.Contains(observable))
            {
                observable.CollectionChanged += OnCollectionChanged;
                _watched.Add(observable);
            }
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every change, whatever its Action, rebuilds the whole list from the source and keeps
            // existing elements by item reference. Xamarin.Forms' ListView applies adds, removes,
            // moves and replaces to its cells one at a time.
            Update(_source, _grouped, true);
        }
    }
}
