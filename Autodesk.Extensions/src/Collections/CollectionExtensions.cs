using System;
using System.Collections.Generic;

namespace Autodesk.Extensions.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Duplicates collapse under the default comparer. A null sequence throws.
        /// </summary>
        public static HashSet<T> AsHashSet<T>(this IEnumerable<T> items) => new HashSet<T>(items);

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
