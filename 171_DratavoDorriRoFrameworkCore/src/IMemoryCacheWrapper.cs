/*
 * Defines a cache contract over Microsoft.Extensions.Caching.Memory: read by key, write with an
 * expiration, remove, and get-or-create in sync and async forms. The create factories receive the
 * MemoryCacheEntryOptions of the entry being built, so they can set its expiration, priority or
 * size while computing the value. SetValue returns a Task even though it takes a value that is
 * already computed.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// Per its own contract, each factory runs only for a key that has no entry. The value it
    /// returns is what later lookups of that key yield until the entry expires or Remove drops it.
    /// </summary>
    public interface IMemoryCacheWrapper
    {
        /// <summary>
        /// Gets a value with the given key.
        /// </summary>
        /// <typeparam name="T">The type of the object for the cached item.</typeparam>
        /// <param name="key">String representing the cache key to lookup.</param>
        T GetValue<T>(string key);

        /// <summary>
        /// Sets the value with the given key.
        /// </summary>
        /// <typeparam name="T">The type of the value to set.</typeparam>
        /// <param name="key">String representing the cache key to set.</param>
        /// <param name="value">String representing the value of the cache key that has to be set.</param>
        /// <param name="cacheExpirationTime">Defines the time after which the <paramref name="value" /> has to be evicted from the <paramref name="key" />.</param>
        Task SetValue<T>(string key, T value, TimeSpan cacheExpirationTime);

        /// <summary>
        /// Gets or creates the entry for the given key cache.
        /// </summary>
        /// <typeparam name="T">The type of the entry.</typeparam>
        /// <param name="key">String representing the key for the cache entry.</param>
        /// <param name="factory">The factory to create a cache entry using the given key if one does not exist.</param>
        /// <returns>The cached value.</returns>
        T GetOrCreate<T>(string key, Func<MemoryCacheEntryOptions, T> factory);

        /// <summary>
        /// Gets or creates a cache entry using the given key.
        /// </summary>
        /// <typeparam name="T">The type of the entry.</typeparam>
        /// <param name="key">The key for the cache entry.</param>
        /// <param name="factory">The factory to create a cache entry using the given key if one does not exist.</param>
        /// <returns>The cached value.</returns>
        Task<T> GetOrCreateAsync<T>(string key, Func<MemoryCacheEntryOptions, Task<T>> factory);

        /// <summary>
        /// Removes the object associated with the given key.
        /// </summary>
        void Remove(string key);
    }
}
