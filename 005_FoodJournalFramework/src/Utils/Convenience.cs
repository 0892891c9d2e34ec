/*
 * Makes a collection's membership of an item match a flag: true adds the item if it is absent,
 * false removes it if it is present.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FoodJournal.Framework.Utils
{
    public static class Convenience
    {
        public static void SetContains<T>(this HashSet<T> set, T item, bool value)
        {
            if (value)
            {
                if (!set.Contains(item)) set.Add(item);
            }
            else
            {
                if (set.Contains(item)) set.Remove(item);
            }
        }

        /// <summary>
        /// For an ObservableCollection, the Contains checks prevent duplicate adds and avoid change
        /// events when membership already matches.
        /// </summary>
        public static void SetContains<T>(this ObservableCollection<T> set, T item, bool value)
        {
            if (value)
            {
                if (!set.Contains(item)) set.Add(item);
            }
            else
            {
                if (set.Contains(item)) set.Remove(item);
            }
        }
    }
}
