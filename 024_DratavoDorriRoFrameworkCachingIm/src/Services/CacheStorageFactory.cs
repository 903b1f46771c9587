using System;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;

namespace Dratavo.DorriRo.Framework.Caching.Implementation.Services
{
    /// <summary>
    ///     Factory of memory cache storage.
    /// </summary>
    internal class CacheStorageFactory : ICacheStorageFactory
    {
        private readonly IMemoryCache _memoryCache;

        /// <summary>
        ///     Constructor with parameters.
        /// </summary>
        /// <param name="memoryCache">
        ///     <see cref="IMemoryCache" />
        /// </param>
        public CacheStorageFactory(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
        }

        /// <inheritdoc />
        public ICacheStorage Create(string cacheKeyPrefix, TimeSpan validityPeriod, bool useSlidingExpiry)
        {
            // Each call gives a storage with its own cancellation source, so Clear on one storage
            // drops only the entries it wrote, even though the cache is shared.
            return new MemoryCacheStorage(validityPeriod, useSlidingExpiry, _memoryCache, cacheKeyPrefix);
        }
    }
}
