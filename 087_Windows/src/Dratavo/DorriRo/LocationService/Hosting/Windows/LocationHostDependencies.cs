/*
 * Registers the main host's services from its configuration: the location server, the data
 * adapters, each vendor's event handlers, and then the connection checker comm handler.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Connections;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position;
using Dratavo.DorriRo.LocationService.Hosting.Server;

namespace Dratavo.DorriRo.LocationService.Hosting.Windows;

internal static class LocationHostDependencies
{
    public static void AddLocationServices(HostBuilderContext builder, IServiceCollection services)
    {
        // This reads the hosting context's configuration, which is available here because
        // ConfigureServices runs after app configuration has been built.
        services.AddLocationServer(builder.Configuration);
        services.AddLocationDataAdapters();

        services.AddCiscoEventHandlers();
        services.AddJuniperEventHandlers();
        services.AddArubaEventHandlers();
        ServerDependencies.AddCommHandler<IConnectionChecker>();

    }
}
