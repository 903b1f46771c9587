/*
 * Collects EasyCaching configuration actions per service collection so caches can be declared
 * before EasyCaching itself is added. Both public methods first seed a collection's list with the
 * default in-memory provider. RegisterCache appends further actions and throws once the collection
 * holds an EasyCachingOptions service. AddInMemoryCache replays every stored action inside
 * AddEasyCaching, so all RegisterCache calls must come first.
 */
using System.Collections.Generic;
using System.Linq;

using EasyCaching.Core.Configurations;

using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Caching;

public static class CachingDependencies
{
    /// <summary>
    /// Keyed by the IServiceCollection instance itself, so each collection keeps its own list;
    /// nothing in this class removes entries.
    /// </summary>
    private static readonly Dictionary<IServiceCollection, List<Action<EasyCachingOptions>>> CacheRegistrations = [];

    private static void RegisterDefaultCachingDependencies(IServiceCollection services)
    {
        // Only the first call for a collection seeds the list, so later calls keep actions already
        // appended and the default provider stays first and appears once.
        if (CacheRegistrations.ContainsKey(services))
        {
            return;
        }
        CacheRegistrations[services] = [options => options.UseInMemory(EasyCachingProviderFactoryExtension.DefaultInMemoryCacheProviderName)];
    }

    /// <summary>
    /// Registers a cache handler to call while registration caching.
    /// The call will be invoked while EasyCache AddEasyCaching method will be called (which is called if AddInMemoryCache extension is called with IServiceCollection.
    /// This is an option to defined caches before easy cache adding method is called. EasyCaching options are expected to be used
    /// </summary>
    /// <param name="services">The service collection the cache is registered for.</param>
    /// <param name="registration">The handler that configures the EasyCaching options.</param>
    /// <exception cref="InvalidOperationException">Thrown when EasyCaching has already been added to the service collection.</exception>
    public static void RegisterCache(this IServiceCollection services, Action<EasyCachingOptions> registration)
    {
        RegisterDefaultCachingDependencies(services);
        // This check runs after seeding, so a rejected call still leaves the default entry in the
        // list.
        if (services.Any(s => s.ServiceType == typeof(EasyCachingOptions)))
        {
            throw new InvalidOperationException("All cache registration should be made before `AddInMemoryCache` called");
        }

        // Actions are later applied in the order they were added, each after the default in-memory
        // provider setup.
        CacheRegistrations[services].Add(registration);
    }

    public static void AddInMemoryCache(this IServiceCollection services)
    {
        RegisterDefaultCachingDependencies(services);

        // register EasyCaching. All registration added to the `RegisterCache` extension will be invoked here
        services.AddEasyCaching(options =>
                                {
                                    foreach (Action<EasyCachingOptions> cacheRegistration in CacheRegistrations[services])
                                    {
                                        cacheRegistration(options);
                                    }
                                });
    }
}
