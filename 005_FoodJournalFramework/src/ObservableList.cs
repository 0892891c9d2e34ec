/*
 * Extends ObservableCollection with batch operations that change the protected Items list
 * directly, so no per-item notification is raised. Each batch then raises a single Reset, even
 * when nothing changed. Subscribers therefore have to re-read the whole list after a batch. Only
 * CollectionChanged is raised; these methods raise no property-change notification for Count.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System;

namespace FoodJournal.Framework
{
    /// <summary>
    /// ObservableCollection with batch operations that raise a single Reset notification per batch.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableList<T> : ObservableCollection<T>
    {
        public ObservableList()
        {
        }
        public ObservableList(IEnumerable<T> items)
        : base(items)
        {
        }

        public virtual void AddRange(IEnumerable<T> items)
        {
            foreach (var i in items) Items.Add(i);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual void SetContents(IEnumerable<T> items)
        {
            Items.Clear();
            foreach (var i in items) Items.Add(i);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Each item removes only its first occurrence; items not in the list are skipped.
        /// </summary>
        public virtual void RemoveSubCollection(IEnumerable<T> items)
        {
            foreach (var i in items)
            {
                Items.Remove(i);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual void RemoveAll(Func<T, bool> condition)
        {
            // Walks backwards so that RemoveAt does not shift indices still to be visited; in
            // [a,b,c], removing b at 1 leaves a at 0 untouched.
            for (var i = Items.Count - 1; i >= 0; i--)
            {
                var item = Items[i];
                if (condition(item))
                {
                    Items.RemoveAt(i);
                }
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void InsertRange(int i, IEnumerable<T> items)
        {
            // Advancing i keeps the inserted items in order: inserting [x,y] at 1 into [a,b] gives
            // [a,x,y,b].
            foreach (var item in items) Items.Insert(i++, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }


        /// <summary>
        /// Returns a snapshot copy; later changes to the collection do not show in it.
        /// </summary>
        public List<T> ToList()
        {
            return new List<T>(this);
        }
    }    
}
