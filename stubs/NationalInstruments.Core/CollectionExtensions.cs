// Stands in for the host framework's collection extensions (NationalInstruments.Core): AddRange on any
// collection.
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
