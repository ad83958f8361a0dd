// Stands in for the host framework's collection extensions (NationalInstruments.Core): the index of an item in a
// read-only list (-1 when it is not there).
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    public static class CollectionExtensions
    {
        public static int IndexOf<T>(this IReadOnlyList<T> list, T item)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(list[i], item))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
