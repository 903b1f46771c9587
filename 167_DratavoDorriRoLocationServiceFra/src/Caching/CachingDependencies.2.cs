using System;
using System.Collections.Generic;
using System.Linq;

using EasyCaching.Core.Configurations;

using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Caching;

/// <summary>
/// Provides extension methods for registering cache providers in dependency injection.
/// </summary>
public static class CachingDependencies
{
    /// <summary>
    /// Customisations are keyed by the service collection instance, so separate collections keep
    /// separate lists and an entry lives for the whole process.
    /// </summary>
    private static readonly Dictionary<IServiceCollection, List<Action<EasyCachingOptions>>> CacheRegistrations = [];

    private static void RegisterDefaultCachingDependencies(IServiceCollection services)
    {
        // Both public methods call this, so the default in-memory provider is seeded only once per
        // collection and never duplicated.
        if (CacheRegistrations.ContainsKey(services))
        {
            return;
        }

        CacheRegistrations[services] =
        [
            options => options.UseInMemory(EasyCachingProviderFactoryExtension.DefaultInMemoryCacheProviderName)
        ];
    }

    /// <summary>
    /// Registers customizations for default In-Memory cache.
    /// </summary>
    /// <param name="services">Service collection/.</param>
    /// <param name="registration">Customization.</param>
    /// <exception cref="InvalidOperationException">Throws if <see cref="AddInMemoryCache(IServiceCollection)"/> method was called before.</exception>
    public static void RegisterCache(this IServiceCollection services, Action<EasyCachingOptions> registration)
    {
        RegisterDefaultCachingDependencies(services);

        // Once AddEasyCaching has registered its options the delegate below has already been
        // handed over, so later additions could be missed and are refused.
        if (services.Any(s => s.ServiceType == typeof(EasyCachingOptions)))
        {
            throw new InvalidOperationException("All cache registration should be made before `AddInMemoryCache` called");
        }

        CacheRegistrations[services].Add(registration);
    }

    /// <summary>
    /// Registers the default In-Memory cashing service.
    /// </summary>
    /// <param name="services">Service collection/.</param>
    public static void AddInMemoryCache(this IServiceCollection services)
    {
        RegisterDefaultCachingDependencies(services);

        services.AddEasyCaching(options =>
        {
            // Runs when the options are built, in insertion order: the default provider first,
            // then each customisation as registered.
            foreach (var customRegistration in CacheRegistrations[services])
            {
                customRegistration.Invoke(options);
            }
        });
    }
}
