/*
 * Extends ObservableCollection with ways to raise change notifications by hand, and with an insert
 * that puts items at the head.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using CalleVo.DataAccessLayer.Interfaces;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    public class BaseObservableCollection<T> : ObservableCollection<T>, IObservableCollection<T>
    {
        #region Ctors

        public BaseObservableCollection() : base() { }
        public BaseObservableCollection(IEnumerable<T> collection) : base(collection) { }

        #endregion

        /// <summary>
        /// Raises a Reset for the whole collection whatever the element is, so bound views re-read
        /// every item. This matters when an item's own fields changed and the item raises no
        /// notifications of its own.
        /// </summary>
        public void SignalElementChanged(T elem)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Raises the same notifications a real change would, count and indexer first and then
        /// Reset, for callers that changed the contents without going through the collection's own
        /// mutators.
        /// </summary>
        public void SignalCollectionChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Adds an overload beside the base Insert(int, T): each call puts the element at index 0,
        /// so the newest item comes first.
        /// </summary>
        public void Insert(T elem)
        {
            base.Insert(0, elem);
        }
    }
}
