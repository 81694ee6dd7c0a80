/*
 * Splits an observable collection into a covariant read-only view and a writable form, plus the
 * property names used for change notification.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CalleVo.DataAccessLayer.Interfaces
{
    /// <summary>
    /// Marked out T, so a view of a derived type fits where one of a base type is expected; the
    /// writable form stays invariant because it accepts T.
    /// </summary>
    public interface IReadableObservableCollection<out T> : IReadOnlyCollection<T>, INotifyPropertyChanged, INotifyCollectionChanged
    {
        void SignalCollectionChanged();
    }

    public interface IObservableCollection<T> : IReadableObservableCollection<T>, ICollection<T>
    {
        void Insert(T elem);
        void SignalElementChanged(T elem);
    }

    public static class ObservableProperties
    {
        /// <summary>
        /// "Count" and "Item[]" are the names ObservableCollection&lt;T&gt; raises in
        /// PropertyChanged when its size or contents change.
        /// </summary>
        public const string CountPropertyName = "Count";
        public const string IndexerPropertyName = "Item[]";
    }
}
