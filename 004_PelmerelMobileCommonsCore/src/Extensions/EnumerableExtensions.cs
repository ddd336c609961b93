/*
 * Adds LINQ-style helpers for sequences: joining strings, index lookup, chunking, maximum by
 * comparer or key, index-range slicing, generation from a producer and side-effect passes. Apart
 * from Join, IndexOf, MaxItem and Apply, every method is an iterator. Its body runs only as the
 * result is enumerated, and again on each new enumeration.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Pelmerel.Mobile.Commons.Core.Extensions
{
    public static class EnumerableExtensions
    {
        public static string Join(this IEnumerable<string> strings)
        {
            return Join(strings, " ");
        }

        public static string Join(this IEnumerable<string> strings, string separator)
        {
            return string.Join(separator, strings);
        }

        public static int IndexOf<T>(this IEnumerable<T> list, T value)
        {
            return list.IndexOf(value, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Linear scan that returns the zero-based position of the first element the comparer
        /// matches, or -1 when none does.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> list, T value, IEqualityComparer<T> comparer)
        {
            int i = 0;
            foreach (var item in list)
            {
                if (comparer.Equals(item, value))
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Example: five items with chunkSize 2 give [1,2], [3,4], [5]. All chunks share one
        /// enumerator, so each chunk must be read fully and in order before the next. A chunk left
        /// unread makes the next chunk start only one element after it. Because this is an
        /// iterator, the chunkSize check runs on first enumeration, not at the call.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> enumerable, int chunkSize)
        {
            if (chunkSize < 1) throw new ArgumentOutOfRangeException(nameof(chunkSize));

            using (var enumerator = enumerable.GetEnumerator())
                while (enumerator.MoveNext())
                    yield return GetChunk(enumerator, chunkSize);
        }

        private static IEnumerable<T> GetChunk<T>(this IEnumerator<T> enumerator, int chunkSize)
        {
            do yield return enumerator.Current;
            while (--chunkSize > 0 && enumerator.MoveNext());
        }

        /// <summary>
        /// Returns null for an empty sequence. The strict greater-than keeps the earliest of equal
        /// maxima.
        /// </summary>
        public static TItem MaxItem<TItem>(this IEnumerable<TItem> items, Func<TItem, TItem, int> compare) where TItem : class
        {
            TItem currentMaxItem = null;
            foreach (var item in items)
            {
                if (currentMaxItem == null || compare(item, currentMaxItem) > 0)
                {
                    currentMaxItem = item;
                }
            }
            return currentMaxItem;
        }

        /// <summary>
        /// Null items are skipped. Example: values 3, 7, 7 return the second item with maxValue 7.
        /// With no non-null items the result is null and maxValue is default(TValue).
        /// </summary>
        public static TItem MaxItem<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> selector, out TValue maxValue) where TItem : class where TValue : IComparable
        {
            TItem currentMaxItem = null;
            maxValue = default(TValue);

            foreach (var item in items)
            {
                if (item != null)
                {
                    var itemValue = selector(item);
                    if (currentMaxItem == null || itemValue.CompareTo(maxValue) > 0)
                    {
                        maxValue = itemValue;
                        currentMaxItem = item;
                    }
                }
            }
            return currentMaxItem;
        }

        public static TItem MaxItem<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> selector) where TItem : class where TValue : IComparable
        {
            TValue maxValue;
            return items.MaxItem(selector, out maxValue);
        }

        /// <summary>
        /// On an IList the indices go straight to the indexer, so they must lie inside the list.
        /// Other sequences are counted through and simply end early. Example: Slice(2, 4) yields
        /// the elements at positions 2 and 3.
        /// </summary>
        public static IEnumerable<T> Slice<T>(this IEnumerable<T> collection, int inclusiveStart, int exclusiveEnd)
        {
            if (collection is IList<T>)
            {
                for (int i = inclusiveStart; i < exclusiveEnd; i++)
                {
                    yield return ((IList<T>)(collection))[i];
                }
            }
            else
            {
                int i = 0;
                foreach (var e in collection)
                {
                    if (i >= inclusiveStart)
                    {
                        if (i < exclusiveEnd)
                        {
                            yield return e;
                        }
                        else break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Same split as Slice. The list path indexes from skipCount to skipCount + takeCount - 1,
        /// while the LINQ Skip and Take path tolerates a shorter sequence.
        /// </summary>
        public static IEnumerable<T> SkipTake<T>(this IEnumerable<T> collection, int skipCount, int takeCount)
        {
            if (collection is IList<T>)
            {
                for (int i = skipCount; i < skipCount + takeCount; i++)
                {
                    yield return ((IList<T>)(collection))[i];
                }
            }
            else 
            {
                foreach (var e in collection.Skip(skipCount).Take(takeCount))
                {
                    yield return e;
                }
            }
        }

        /// <summary>
        /// Calls generator until it returns null, so a generator that never does makes an endless
        /// sequence.
        /// </summary>
        public static IEnumerable<T> Generate<T>(Func<T> generator) where T : class
        {
            while (true)
            {
                var value = generator();
                if (value == null)
                {
                    yield break;
                }
                yield return value;
            }
        }

        public static IEnumerable<T> Generate<T>(Func<T?> generator) where T : struct
        {
            while (true)
            {
                var value = generator();
                if (value == null)
                {
                    yield break;
                }
                yield return value.Value;
            }
        }

        public static void Apply<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach (var item in list)
            {
                action(item);
            }
        }

        /// <summary>
        /// Runs action on each element just before yielding it. Nothing happens until enumeration,
        /// and the actions repeat on re-enumeration, whereas Apply runs everything at once.
        /// </summary>
        public static IEnumerable<T> Do<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach (var item in list)
            {
                action(item);
                yield return item;
            }
        }

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> list)
        {
            foreach (var item in list)
            {
                if (item != null)
                {
                    yield return item;
                }
            }
        }
    }
}
