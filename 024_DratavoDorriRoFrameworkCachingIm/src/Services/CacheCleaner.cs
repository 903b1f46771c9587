using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;

namespace Dratavo.DorriRo.Framework.Caching.Implementation.Services
{
    /// <summary>
    ///     Service for remove all cached data from <see cref="IMemoryCache" /> instance
    /// </summary>
    public sealed class CacheCleaner : ICacheCleaner
    {
        /// <summary>
        /// Used as a concurrent set; only the keys matter and every value is byte.MinValue.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _cacheInstanceKeys;

        /// <summary>
        ///     Constructor with parameters
        /// </summary>
        /// <param name="memoryCache">
        ///     <see cref="IMemoryCache" />
        /// </param>
        public CacheCleaner(IMemoryCache memoryCache)
        {
            MemoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
            _cacheInstanceKeys = new ConcurrentDictionary<string, byte>();
        }

        /// <summary>
        /// <see cref="IMemoryCache" />
        /// </summary>
        public IMemoryCache MemoryCache { get; }

        /// <summary>
        ///     Adds a key to the internal list. Uses thread-safe operations
        /// </summary>
        /// <param name="key">
        ///     The cache key
        /// </param>
        public void AddKey(string key)
        {
            // TryAdd returns false for a key already present, so duplicates are ignored without
            // throwing.
            _cacheInstanceKeys.TryAdd(key, byte.MinValue);
        }

        /// <summary>
        ///     Remove key from internal list. Uses thread-safe operations
        /// </summary>
        /// <param name="key">
        ///     The cache key
        /// </param>
        public void RemoveKey(string key)
        {
            // Removing a key that is not tracked does nothing.
            _cacheInstanceKeys.TryRemove(key, out var _);
        }
        
        /// <summary>
        ///     Clear keys list. Uses thread-safe operations
        ///     You should use it careful(only if you create new <see cref="IMemoryCache" /> after these method call) 
        /// </summary>
        public void ClearKeys()
        {
            // This only stops tracking; entries already in the cache stay there and Clean can no
            // longer reach them.
            _cacheInstanceKeys.Clear();
        }

        /// <summary>
        ///     Removes all cached data
        /// </summary>
        public void Clean()
        {
            // Keys enumerates a snapshot, so other threads may add or remove keys while this loop
            // runs. The keys stay tracked after removal, so a later Clean removes them again.
            foreach (var cacheInstanceKey in _cacheInstanceKeys.Keys)
                MemoryCache.Remove(cacheInstanceKey);
        }
    }
}
