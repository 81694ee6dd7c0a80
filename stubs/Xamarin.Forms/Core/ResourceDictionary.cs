// Stand-in for Xamarin.Forms, written from this project's calls: ResourceDictionary and resource lookup up the tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        readonly ObservableCollection<ResourceDictionary> _merged = new ObservableCollection<ResourceDictionary>();

        public ICollection<ResourceDictionary> MergedDictionaries
        {
            get { return _merged; }
        }

        public object this[string key]
        {
            get
            {
                object value;
                if (TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException("The resource '" + key + "' is not present in the dictionary.");
            }
            // Setting a value raises no change notice here, unlike Xamarin.Forms, where a changed
            // key updates the elements that use it as a dynamic resource.
            set { _inner[key] = value; }
        }

        public ICollection<string> Keys
        {
            get { return _inner.Keys; }
        }

        public ICollection<object> Values
        {
            get { return _inner.Values; }
        }

        public int Count
        {
            get { return _inner.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(string key, object value)
        {
            _inner.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            object value;
            return TryGetValue(key, out value);
        }

        public bool Remove(string key)
        {
            return _inner.Remove(key);
        }

        // Searches this dictionary, then the merged ones (last merged first).
        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value))
                return true;
            for (int i = _merged.Count - 1; i >= 0; i--)
                if (_merged[i].TryGetValue(key, out value))
                    return true;
            value = null;
            return false;
        }

        public void Clear()
        {
            _inner.Clear();
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
        {
            _inner.Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        }

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _inner.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal static class ResourceLookup
    {
        // The element's own Resources, then its parents', then Application.Current.Resources.
        public static bool TryGetResource(this Element element, string key, out object value)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                if (current is VisualElement visual && visual.HasResources && visual.Resources.TryGetValue(key, out value))
                    return true;
                if (current is Application app && app.Resources.TryGetValue(key, out value))
                    return true;
            }
            var application = Application.Current;
            if (application != null && application.Resources.TryGetValue(key, out value))
                return true;
            value = null;
            return false;
        }
    }
}
