namespace Dratavo.Mellerex.Share.Interfaces
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Caching.Memory;

    /// <summary>
    /// Defines a contract for an in-memory caching service to store and retrieve data.
    /// </summary>
    public interface IMemoryCacheWrapper
    {
        /// <summary>
        /// Retrieves an item from the memory cache by its unique key.
        /// </summary>
        /// <typeparam name="T">The type of the cached item.</typeparam>
        /// <param name="key">The unique key identifying the cached item.</param>
        /// <returns>The cached item if found; otherwise, returns null.</returns>
        T Get<T>(string key);

        /// <summary>
        /// Stores an item in the memory cache with a specified key and expiration time.
        /// </summary>
        /// <typeparam name="T">The type of the item to cache.</typeparam>
        /// <param name="key">The unique key identifying the cached item.</param>
        /// <param name="value">The item to cache.</param>
        /// <param name="cacheExpirationTime">The time span after which the cached item expires.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task Set<T>(string key, T value, TimeSpan cacheExpirationTime);

        Task<T> GetOrCreateAsync<T>(string key, Func<MemoryCacheEntryOptions, Task<T>> factory);

        /// <summary>
        /// Removes an item identified by the specified key from the memory cache.
        /// </summary>
        /// <param name="key">The unique key identifying the cached item to remove.</param>
        void Remove(string key);
    }
}
