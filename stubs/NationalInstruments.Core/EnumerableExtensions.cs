// Stands in for the host framework's enumerable helpers (NationalInstruments): ForEach over any sequence, AddRange to any
// collection, whether a sequence is empty, removing the keys of a dictionary that match.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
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
