// Stands in for the host framework's enumerable helpers (NationalInstruments): one item as a sequence, ForEach over any
// sequence, FindIndex in any list, AddRange to any collection, whether a sequence is empty, removing the keys of a
// dictionary that match, the first item or a default given, the items not of a type, whether a sequence has exactly a count of items, running an action on
// an item; (NationalInstruments.MocCommon) whether a sequence has more items than a count.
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

        /// <summary>The first item, or the default given when there is none.</summary>
        public static T FirstOrDefault<T>(this IEnumerable<T> items, T defaultValue)
        {
            foreach (var item in items)
            {
                return item;
            }
            return defaultValue;
        }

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

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();

        public static void RemoveKeysWhere<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, bool> match) =>
            dictionary.Keys.Where(match).ToList().ForEach(key => dictionary.Remove(key));
    }
}

namespace NationalInstruments.MocCommon
{
    public static class EnumerableCountExtensions
    {
        public static bool HasMoreThan<T>(this IEnumerable<T> items, int count) => items.Skip(count).Any();
    }
}
