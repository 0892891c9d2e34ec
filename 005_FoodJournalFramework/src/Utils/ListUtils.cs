/*
 * Null-tolerant emptiness test for sequences.
 */
using System.Collections.Generic;
using System.Linq;

namespace FoodJournal.Framework.Utils
{
    public static class ListUtils
    {
        public static bool HasAny<T>(this IEnumerable<T> data)
        {
            // Null gives false; Any starts enumerating, so a lazy sequence runs up to its first
            // element.
            return data != null && data.Any();
        }
    }
}
