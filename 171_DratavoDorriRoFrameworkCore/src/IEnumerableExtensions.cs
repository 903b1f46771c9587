namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Provided to have more extensions associated with the framework
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// The is empty or null list.
        /// </summary>
        /// <typeparam name="T">A generic enumerable type</typeparam>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// If the list is null or has zero items in it
        /// </returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
        {
            // Any() stops at the first element, so a lazy sequence is only partly enumerated, but
            // a second enumeration by the caller runs it again.
            return list == null || !list.Any();
        }
        
        /// <summary>
        /// Returns elements from a sequence that follow the first element that satisfies the given condition.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of the sequence.</typeparam>
        /// <param name="source">The sequence to extract elements from</param>
        /// <param name="predicate">A delegate that specifies the condition for the first element.</param>
        /// <exception cref="System.ArgumentNullException">source</exception>
        public static IEnumerable<TSource> TakeAfter<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            // Checked here, outside the iterator, so a null source throws at the call instead of
            // at first enumeration.
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Splitting off the iterator keeps the source check eager.
            return TakeAfterInternal(source, predicate);
        }

        private static IEnumerable<TSource> TakeAfterInternal<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            // A null predicate yields an empty sequence rather than throwing.
            if (predicate == null)
            {
                yield break;
            }

            var conditionMet = false;
            foreach (var element in source)
            {
                // The matching element itself is skipped; only elements after it are returned,
                // e.g. [1,2,3,4] with x == 2 gives [3,4]. No match gives an empty sequence.
                if (conditionMet)
                {
                    yield return element;
                }
                else
                {
                    if (predicate(element))
                    {
                        conditionMet = true;
                    }
                }
            }
        }
    }
}
