/*
 * Reports whether a sequence is null or has no items, using Count on collections and otherwise
 * asking Any for a first element.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dravinor
{
    public static class IEnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
                return true;
            if (enumerable is ICollection<T> list)
                return list.Count < 1;
            return !enumerable.Any();
        }
    }
}
