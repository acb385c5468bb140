/*
 * Adds each item of a sequence to a hash set; HashSet.Add quietly skips items already present.
 */
using System.Collections.Generic;

namespace QualeMex.Extensions
{
    public static class HashSetExtensions
    {
        public static void AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                hashSet.Add(item);
            }
        }
    }
}
