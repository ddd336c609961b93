/*
 * Lifts a single value into sequences or arrays, and turns a reference into null under a
 * condition.
 */
using System.Linq;
using System.Collections.Generic;

namespace Pelmerel.Mobile.Commons.Core.Extensions
{
    public static class ObjectExtensions
    {
        public static IEnumerable<T> Repeat<T>(this T element, int count)
        {
            return Enumerable.Repeat(element, count);
        }

        /// <summary>
        /// The sequence never ends, so bound it with Take or similar before materialising it.
        /// </summary>
        public static IEnumerable<T> RepeatForever<T>(this T element)
        {
            while (true)
            {
                yield return element;
            }
        }

        /// <summary>
        /// Lazy: each call gives a new one-element iterator, while AsSingleElementArray builds a
        /// new array each call.
        /// </summary>
        public static IEnumerable<T> AsSingleElementEnumerable<T>(this T element)
        {
            yield return element;
        }

        public static T[] AsSingleElementArray<T>(this T element)
        {
            return new[] { element };
        }

        public static T ButNullIf<T>(this T @object, bool condition) where T : class
        {
            return condition ? null : @object;
        }
    }
}
