/*
 * Registers the location inspection services only when a non-empty "LocationService" connection
 * string is configured, and otherwise registers just a stub live-view inspector. The full set adds
 * caching, database access, server discovery, the service client, the system clock, bound options,
 * the shared history provider, inspectors and telemetry.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Dratavo.DorriRo.LocationService.Database.Access;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using Dratavo.DorriRo.LocationService.Hosting.Client;
using Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;
using LiveView = Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService;

public static class AgentServiceDependencies
{
    public static void AddLocationInspectors(this IServiceCollection services, IConfiguration config)
    {
        // A missing or empty connection string takes the stub branch, so nothing that needs the
        // database is registered.
        if (!string.IsNullOrEmpty(config.GetConnectionString("LocationService")))
        {
            services.AddInMemoryCache();
            services.AddDatabaseAccess();
            // The discoverer reads "landanix_instance_id" on each access, while
            // AgentServiceConfiguration.ServerId below is parsed when the options are built.
            services.AddSingleton<IServerDiscoverer, LandanixServerDiscoverer>();
            services.AddLocationServiceClient(config, null);
            services.AddSingleton(TimeProvider.System);

            services.Configure<LocationInspectorConfiguration>(config.GetSection("LocationInspector"));
            services.Configure<AgentServiceConfiguration>(options =>
            {
                // A missing or non-numeric "landanix_instance_id" yields 0 rather than failing at
                // startup.
                options.ServerId = int.TryParse(config.GetSection("landanix_instance_id").Value, out var id) ? id : 0;
            });
            // Singleton, so every transient LiveViewInspector shares one history cache and one
            // DisconnectTime.
            services.AddSingleton<LiveView.IHistoryProvider, LiveView.HistoryProvider>();
            services.AddTransient<LiveView.ILiveViewInspector, LiveView.LiveViewInspector>();
            services.AddTelemetryPublisher("Dratavo.DorriRo.Landanix");
            services.AddSingleton<IFindDeviceInspector, FindDeviceInspector>();
        }
        else
        {
            // A singleton here, unlike the transient registration in the full branch.
            services.AddSingleton<LiveView.ILiveViewInspector, LiveView.LiveViewInspectorStub>();
        }
    }
}
