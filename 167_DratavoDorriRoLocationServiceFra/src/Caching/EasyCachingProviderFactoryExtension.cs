using EasyCaching.Core;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Caching;

/// <summary>
/// Provides extension methods to enhance the functionality of the <see cref="IEasyCachingProviderFactory"/> 
/// for managing cache providers in the DorriRo Location Service framework.
/// </summary>
public static class EasyCachingProviderFactoryExtension
{
    #region Constants and Fields

    /// <summary>
    /// Represents the name of the default in-memory cache provider.
    /// </summary>
    /// <remarks>
    /// This constant can be used to register or retrieve the default cache provider that uses an in-memory cache mechanism.
    /// It is recommended for use cases where persistence across application restarts is not required, or for lightweight caching scenarios.
    /// </remarks>
    public const string DefaultInMemoryCacheProviderName = "DefaultInMemoryCache";

    #endregion

    /// <summary>
    /// Retrieves the default cache provider instance using the caching provider factory.
    /// </summary>
    /// <param name="cachingProviderFactory">The caching provider factory used to create and manage cache provider instances.</param>
    /// <returns>An instance of <see cref="IEasyCachingProvider"/> configured as the default cache provider.</returns>
    public static IEasyCachingProvider GetDefaultCacheProvider(this IEasyCachingProviderFactory cachingProviderFactory)
        => cachingProviderFactory.GetCachingProvider(DefaultInMemoryCacheProviderName);
}
