using System;
using System.Threading.Tasks;

using Microsoft.Extensions.Caching.Memory;

namespace Dratavo.DorriRo.Framework.Caching.CacheStorage
{
    /// <summary>
    /// Exposes cleaner functionalities of cache.
    /// </summary>
    public interface ICacheCleaner
    {
        /// <summary>
        /// Gets the memory cache instance.
        /// </summary>
        IMemoryCache MemoryCache { get; }

        /// <summary>
        /// Adds a key to clear when <see cref="Clean"/> is invoked.
        /// </summary>
        /// <param name="key">The key.</param>
        void AddKey(string key);

        /// <summary>
        /// Removes a key when cleaning up the cache.
        /// </summary>
        /// <param name="key">The key.</param>
        void RemoveKey(string key);

        /// <summary>
        /// Clears previously added keys.
        /// </summary>
        void ClearKeys();

        /// <summary>
        /// Clean up all the registered keys from the cache.
        /// It does not clean up all the cache.
        /// </summary>
        void Clean();
    }

    /// <summary>
    /// Storage with cache functionalities.
    /// </summary>
    public interface ICacheStorage : IDisposable
    {
        /// <summary>
        /// Returns the cached value stored under the key, as an untyped object.
        /// </summary>
        object GetObject(string key);

        /// <summary>
        /// Keyless overload; pairs with the keyless StoreObject overload.
        /// </summary>
        object GetObject();

        object GetOrCreate(string key, Func<string, object> factory);

        T GetOrCreate<T>(string key, Func<string, T> factory);

        /// <summary>
        /// The factory is awaited only when the key has no cached value.
        /// </summary>
        Task<T> GetOrCreateAsync<T>(string key, Func<string, Task<T>> factory);

        /// <summary>
        /// When useSlidingExpiry is true, the timespan restarts on each access; otherwise the entry
        /// expires at a fixed time after storing.
        /// </summary>
        void StoreObject(string key, object value, TimeSpan expirationTimespan, bool useSlidingExpiry);

        void StoreObject(string key, object value);

        void StoreObject(object value);

        void RemoveObject(string key);

        void Clear();
    }

    /// <summary>
    /// Builds stores whose keys all carry the given prefix.
    /// </summary>
    public interface ICacheStorageFactory
    {
        /// <summary>
        /// The validity period and sliding flag become the store's default expiry.
        /// </summary>
        ICacheStorage Create(string cacheKeyPrefix, TimeSpan validityPeriod, bool useSlidingExpiry);
    }
}
