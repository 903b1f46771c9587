/*
 * Registers the indoor-location services with a dependency-injection container. AddIndoorLocation
 * is the entry point: it adds shared infrastructure, vendor data adapters, telemetry, position
 * coordination and access-point import, and calls AddMobiControlServices, which in turn calls
 * AddMobiControlCredentialGenerator. One configuration object feeds the client, coordinator,
 * MobiControl webhook and importer registrations, each of which reads its own section or the whole
 * object.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LocationService.Database.Access;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using Dratavo.DorriRo.LocationService.Hosting.Client;
using Dratavo.DorriRo.LocationService.Integration.ManagementService.MobiControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

namespace Dratavo.DorriRo.LocationService.Integration.ManagementService;

public static class ManagementServiceDependencies
{
    public static void AddIndoorLocation(this IServiceCollection services, IConfiguration locationManagerConfig)
    {
        // Exposes the system clock as a singleton so consumers resolve time through the container.
        services.AddSingleton(TimeProvider.System);
        services.AddDatabaseAccess();
        services.AddInMemoryCache();

        services.AddSingleton<IServerDiscoverer, XdsServerDiscoverer>();
        services.AddLocationServiceClient(locationManagerConfig);
        services.AddLocationDataAdapters();
        services.AddArubaLocationDataAdapters();
        services.AddExtremeLocationDataAdapters();
        // The Cisco adapters receive ServerType.Xds, the same server kind as the discoverer
        // registered above.
        services.AddCiscoLocationDataAdapters(ServerType.Xds);
        services.AddJuniperLocationDataAdapters();
        services.AddMobiControlServices(locationManagerConfig);
        services.AddTelemetryPublisher("Dratavo.DorriRo.Xds");
        // nameof yields the simple name "PositionCoordinator", so the section is keyed by the
        // coordinator class name, not by its configuration type's name.
        services.Configure<PositionCoordinatorConfiguration>(locationManagerConfig.GetSection(nameof(PositionCoordinator)));
        services.AddSingleton<IPositionCoordinator, PositionCoordinator>();

        services.AddAccessPointImporter(locationManagerConfig);
    }

    public static void AddMobiControlServices(this IServiceCollection services, IConfiguration config)
    {
        // Throws before anything is registered, so a null config leaves the collection untouched.
        ArgumentNullException.ThrowIfNull(config);

        services.Configure<MobiControlLocationWebhookConfig>(config.GetSection(nameof(MobiControlLocationWebhookConfig)));
        services.AddSingleton<IWebhookProcessor, WebhookProcessor>();
        services.AddSingleton<IWebhookDataProviderManager, WebhookDataProviderManager>();
        services.AddSingleton<IMobiControlWebhookGenerator, MobiControlWebhookGenerator>();
        services.AddMobiControlCredentialGenerator();
        services.AddHostedService<MobiControlWebhookService>();
    }

    public static void AddMobiControlCredentialGenerator(this IServiceCollection services)
    {
        // The instance is built here rather than by the container, so every resolution shares this
        // one object and its constructor receives no injected dependencies.
        services.AddSingleton<IDataProviderCredentialGenerator>(new MobiControlCredentialGenerator());
    }
}
