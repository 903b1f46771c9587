using System;

using EasyCaching.Core;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Caching
{
    /// <summary>
    /// Extension methods for <see cref="IEasyCachingProviderFactory"/>.
    /// </summary>
    public static class EasyCachingProviderFactoryExtension
    {
        /// <summary>
        /// The name of the default In-Memory cache provider.
        /// </summary>
        public const string DefaultInMemoryCacheProviderName = "DefaultInMemoryCache";

        /// <summary>
        /// Get the default cache extension provider.
        /// </summary>
        /// <param name="cachingProviderFactory">The caching provider factory.</param>
        /// <returns>The caching provider.</returns>
        public static IEasyCachingProvider GetDefaultCacheProvider(this IEasyCachingProviderFactory cachingProviderFactory)
        {
            // Resolves by the same name that CachingDependencies registers, so renaming the
            // constant changes both sides together.
            return cachingProviderFactory.GetCachingProvider(DefaultInMemoryCacheProviderName);
        }
    }
}
