using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    // An observable collection that keeps its elements sorted (IComparable) and holds each element once.
    public class SortedObservableSet<T> : BaseObservableCollection<T>
    {
        /// <summary>
        /// The requested index is ignored. A duplicate is dropped; otherwise the item goes after
        /// every element comparing equal or less, so equal items keep insertion order.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (Contains(item))
                return;
            var comparer = Comparer<T>.Default;
            int position = 0;
            while (position < Count && comparer.Compare(this[position], item) <= 0)
                position++;
            base.InsertItem(position, item);
        }
    }
}
