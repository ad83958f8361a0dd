// Stands in for the host framework's enumerable helpers: one item as a sequence, ForEach over any sequence and
// FindIndex in any list, the items not of a type, whether a sequence has exactly a count of items, running an action
// on an item (NationalInstruments); whether a sequence has more items than a count
// (NationalInstruments.MocCommon).
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> ToEnumerable<T>(this T item) => new[] { item };

        /// <summary>The items that are not of type <typeparamref name="TExcluded"/>.</summary>
        public static IEnumerable<T> NotOfType<TExcluded, T>(this IEnumerable<T> items) => items.Where(i => !(i is TExcluded));

        public static bool HasExactly<T>(this IEnumerable<T> items, int count) => items.Take(count + 1).Count() == count;

        /// <summary>Runs the action on the item.</summary>
        public static void Let<T>(this T item, Action<T> action) => action(item);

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
