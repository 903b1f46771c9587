using System;
using System.Collections.Generic;

namespace Dratavo.Utilities.Extensions
{
    /// <summary>
    /// Extension methods for sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action for each item, in order; a null sequence does nothing.
        /// </summary>
        public static void DoForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            ArgumentNullException.ThrowIfNull(action);
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
