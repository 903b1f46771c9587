using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Caching.Implementation.Services;
using Unity;
using Unity.Extension;

namespace Dratavo.DorriRo.Framework.Caching.Implementation
{
    /// <summary>
    ///     <see cref="IUnityContainer" /> extensions for cache injection.
    /// </summary>
    public static class DependencyInjectionExtensions
    {
        /// <summary>
        ///     Adds cache storage.
        /// </summary>
        /// <param name="container">Dependency Injection container</param>
        public static void AddCacheStorage(this IUnityContainer container)
        {
            // only register a cache if there is no other registered instance:
            if (!container.IsRegistered<IMemoryCache>())
            {
                // Compaction only runs when a size limit is set; with 0.1, a compaction pass
                // evicts about 10% of entries, e.g. 100 of 1000.
                var cache = new MemoryCache(new MemoryCacheOptions
                {
                    CompactionPercentage = 0.1,
                });
                container.RegisterInstance<IMemoryCache>(cache);
            }
            
            // Registered as a type rather than an instance, so each resolve builds a new factory,
            // all sharing the one registered IMemoryCache.
            container.RegisterType<ICacheStorageFactory, CacheStorageFactory>();
        }

        /// <summary>
        ///     Adds the cache cleaner for key.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="key">The key.</param>
        public static void AddCacheCleanerForKey(this IUnityContainer container, string key)
        {
            // The first call creates the cleaner and later calls reuse it, so keys from every call
            // collect in one instance.
            var cleaner = container.IsRegistered<ICacheCleaner>() ? container.Resolve<ICacheCleaner>() : null;

            if (cleaner == null)
            {
                // The cleaner is bound to whichever IMemoryCache is registered now, so
                // AddCacheStorage must run first or this resolve has no cache to use.
                cleaner = new CacheCleaner(container.Resolve<IMemoryCache>());
                container.RegisterInstance(cleaner);
            }

            // Adding a key twice leaves a single entry.
            cleaner.AddKey(key);
        }
    }
}
