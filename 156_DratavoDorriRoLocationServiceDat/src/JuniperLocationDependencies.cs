/*
 * Registers the Juniper location adapter and its credential generator as singletons, then returns
 * the same collection so that registration calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;

using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Credentials;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;

public static class JuniperLocationDependencies
{
    public static IServiceCollection AddJuniperLocationDataAdapters(this IServiceCollection services)
    {
        // Each AddSingleton call that names an implementation type creates its own instance.
        // Resolving this interface and IJuniperAdapter therefore yields two separate
        // JuniperAdapter objects.
        services.AddSingleton<ILocationDataAdapterInternal, JuniperAdapter>();
        services.AddSingleton<IJuniperAdapter, JuniperAdapter>();
        services.AddSingleton<IDataProviderCredentialGenerator, JuniperCredentialGenerator>();
        return services;
    }
}
