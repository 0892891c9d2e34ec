/*
 * Keeps at most maxCapacity entries, evicting the least recently used. A dictionary maps each key
 * to its node in a linked list whose front is the most recent and whose back is the least recent.
 * Insert and GetItem move the touched node to the front. There is no locking, so shared use across
 * threads needs outside synchronization.
 */
using System.Collections.Generic;

namespace FoodJournal.Framework.Utils
{
    public class LruCache<K, V>
    {
        private int maxCapacity;
        /// <summary>
        /// Storing nodes rather than values lets a hit move its entry to the front without
        /// searching the list.
        /// </summary>
        private Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> cache;
        private LinkedList<KeyValuePair<K, V>> tracker;

        public LruCache(int maxCapacity)
        {
            this.maxCapacity = maxCapacity;
            cache = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>(maxCapacity);
            tracker = new LinkedList<KeyValuePair<K, V>>();
        }

        public void Insert(K key, V value)
        {
            if (cache.ContainsKey(key))
            {
                // An update keeps the same node and only swaps its pair, then marks it most
                // recent.
                cache[key].Value = new KeyValuePair<K, V>(key, value);
                MakeMostRecentlyUsed(cache[key]);
                return;
            }

            // maxCapacity must be positive: with 0, Count equals it on the first Insert, and the
            // list is empty. Example: with capacity 2, insert A and B, then GetItem(A); inserting
            // C evicts B.
            if (cache.Count == maxCapacity)
                RemoveLeastRecentlyUsed();


            tracker.AddFirst(new KeyValuePair<K, V>(key, value));
            cache.Add(key, tracker.First);
        }

        public bool ContainsKey(K key)
        {
            return cache.ContainsKey(key);
        }

        /// <summary>
        /// A missing key returns default(V) and leaves the order unchanged; use ContainsKey to tell
        /// it apart from a stored default.
        /// </summary>
        public V GetItem(K key)
        {
            if (cache.ContainsKey(key))
            {
                MakeMostRecentlyUsed(cache[key]);
                return cache[key].Value.Value;
            }
            else
                return default(V);
        }

        private void MakeMostRecentlyUsed(LinkedListNode<KeyValuePair<K, V>> item)
        {
            tracker.Remove(item); //based on testing for profiling, this line needs maximum optimization, shaved off 1 | 3 ms by changing from cache[item] to item
            tracker.AddFirst(item);
        }

        private void RemoveLeastRecentlyUsed()
        {
            // The key is read from the tail node before removal so the dictionary entry can be
            // dropped too.
            cache.Remove(tracker.Last.Value.Key); //I wish I didn't have to get the node here
            tracker.RemoveLast();

        }
    }
}
