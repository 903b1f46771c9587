/*
 * Looks up a key in a read-only dictionary and returns the caller's fallback when the key is
 * absent, throwing only when the dictionary itself is null.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib
{
    /// <summary>
    /// IReadOnlyDictionary extensions
    /// </summary>
    internal static class CollectionExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            if (dictionary == null)
            {
                throw new System.ArgumentNullException(nameof(dictionary));
            }

            // Example: for a dictionary holding a→1, key "b" with default 0 yields 0, while key
            // "a" yields 1.
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }
    }
}
