using System;
using Unity;

namespace Dratavo.DorriRo.Framework.Caching.CacheStorage
{
    /// <summary>
    /// Provides functionality to configure caches
    /// </summary>
    public static class CacheStorageExtensions
    {
        /// <summary>
        /// Configures the cache storage.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="cacheName">Name of the cache.</param>
        /// <param name="timeSpan">The time span.</param>
        /// <param name="useSlidingExpiry">if set to <c>true</c> [use sliding expiry].</param>
        public static void ConfigureCacheStorage(this IUnityContainer container, string cacheName, TimeSpan timeSpan, bool useSlidingExpiry = false)
        {
            // Requires that an ICacheStorageFactory is already registered.
            var cacheStorageFactory = container.Resolve<ICacheStorageFactory>();
            var cacheStorage = cacheStorageFactory.Create(cacheName, timeSpan, useSlidingExpiry);
            // Registered under cacheName, so each named cache is resolved by that name.
            // Registering the same name again replaces the earlier instance.
            container.RegisterInstance(cacheName, cacheStorage);
        }
    }
}
