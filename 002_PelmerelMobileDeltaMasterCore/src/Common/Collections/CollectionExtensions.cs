/*
 * Extension helpers: remove the dictionary entries that match a predicate, and add an item only
 * when it is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMaster.Core.Pgk.Extensions
{
    public static class CollectionExtensions
    {
        public static void RemoveWhere<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            // ToList copies the matches first, because removing from a dictionary while
            // enumerating it would throw.
            foreach (var entry in dictionary.Where(predicate).ToList())
            {
                dictionary.Remove(entry.Key);
            }
        }

        public static void AddUnique<T>(this ICollection<T> collection, T item)
        {
            if (!collection.Contains(item))
            {
                collection.Add(item);
            }
        }
    }
}
