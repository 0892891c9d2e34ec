using System.Collections.Generic;

namespace FoodJournal.Framework.Utils
{
    /// <summary>
    /// A list kept in the order of its comparer; an item goes after the items equal to it.
    /// </summary>
    public class SortedList<T> : List<T>
    {
        readonly IComparer<T> comparer;

        public SortedList(IComparer<T> comparer)
        {
            this.comparer = comparer;
        }

        public void AddSorted(T item)
        {
            int index = Count;
            while (index > 0 && comparer.Compare(this[index - 1], item) > 0)
                index--;
            Insert(index, item);
        }
    }
}
