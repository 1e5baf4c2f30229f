/*
 * Finds the zero-based position of the first element equal to a value, using the default equality
 * comparer when none is given, and returns -1 when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AdvanceGuardCommon.Extensions
{
    public static class EnumerableExtensions
    {
        public static int IndexOf<T>(this IEnumerable<T> obj, T value)
        {
            return IndexOf(obj, value, null);
        }

        public static int IndexOf<T>(this IEnumerable<T> obj, T value, IEqualityComparer<T> comparer)
        {
            comparer = comparer ?? EqualityComparer<T>.Default;
            // Pairs each element with its position and stops at the first match, so searching [3,
            // 5, 5] for 5 gives 1.
            var found = obj.Select((a, i) => new { a, i }).FirstOrDefault(x => comparer.Equals(x.a, value));
            return found != null ? found.i : -1;
        }
    }
}
