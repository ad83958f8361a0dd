// Stands in for the host framework's enumerable helpers: one item as a sequence, ForEach over any sequence and
// FindIndex in any list (NationalInstruments); whether a sequence has more items than a count
// (NationalInstruments.MocCommon).
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> ToEnumerable<T>(this T item) => new[] { item };

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>The index of the first item that matches; -1 when none does.</summary>
        public static int FindIndex<T>(this IList<T> items, Predicate<T> match)
        {
            for (var i = 0; i < items.Count; i++)
            {
                if (match(items[i]))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}

namespace NationalInstruments.MocCommon
{
    public static class EnumerableCountExtensions
    {
        public static bool HasMoreThan<T>(this IEnumerable<T> items, int count) => items.Skip(count).Any();
    }
}
