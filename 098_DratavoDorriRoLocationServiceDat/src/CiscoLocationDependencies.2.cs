using Microsoft.Extensions.DependencyInjection;

using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Firehose;
using Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;

/// <summary>
/// Provides extension methods for setting up Cisco dependencies in an <see cref="IServiceCollection" />.
/// </summary>
public static class CiscoLocationDependencies
{
    /// <summary>
    /// Set up Cisco data provider and data adapter and all their dependencies and services in the <see cref="IServiceCollection" />
    /// </summary>
    /// <param name="services">The service collection</param>
    public static void AddCiscoLocationDataAdapters(this IServiceCollection services, ServerType hostingServerType = ServerType.XDS)
    {
        // The Data Adapter can run inside an XDS or XL server. The host executing the command will dictate the authentication method required
        // In the XL server, do not authenticate, use this Stub. In the XDS server, this will be the generated credentials
        if (hostingServerType != ServerType.XDS)
        {
            // Calls outside XDS are not authenticated. The stub exists only so that services depending on
            // a host provider can still be resolved; any call on it throws.
            services.AddSingleton<IReadOnlyHostProvider, HostProviderStub>();
            // This single shared instance is created here, not by the container, and is fixed to
            // the Cisco provider type.
            services.AddSingleton<IDataProviderCredentialGenerator>(new BasicCredentialGenerator(DataProviderType.Cisco));
        }
        else
        {
            // In XDS, the container builds the generator, so its constructor dependencies
            // must be registered in that host.
            services.AddSingleton<IDataProviderCredentialGenerator, CiscoCredentialsGenerator>();
        }

        // These are two separate singleton registrations, so each interface resolves to its own
        // CiscoAdapter instance. Any state in one adapter is not visible through the other.
        services.AddSingleton<ILocationDataAdapterInternal, CiscoAdapter>();
        services.AddSingleton<ICiscoAdapter, CiscoAdapter>();
    }
}
