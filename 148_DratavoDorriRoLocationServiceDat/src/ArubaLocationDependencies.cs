using Microsoft.Extensions.DependencyInjection;

using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Client;
using Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location;

/// <summary>
/// Contains service dependencies for Aruba Location.
/// </summary>
public static class ArubaLocationDependencies
{
    /// <summary>
    /// Adds Aruba Location data adapters to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    public static void AddArubaLocationDataAdapters(this IServiceCollection services)
    {
        // All three are singletons, so the adapter and factory are shared across requests and must
        // hold no per-call state.
        services.AddSingleton<ILocationDataAdapterInternal, ArubaAdapter>();
        services.AddSingleton<IArubaClientFactory, ArubaClientFactory>();
        // This provider type uses no generated credentials, so an empty generator is registered
        // for it.
        services.AddSingleton<IDataProviderCredentialGenerator>(new EmptyCredentialsGenerator(DataProviderType.Aruba));
    }
}
