/*
 * Builds the optional Juniper data provider host and wires its event handlers into the main host.
 * Both entry points do nothing unless the Juniper configuration file is present.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Generators;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Framework.Core.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position;

public static class JuniperHostBuilder
{
    /// <summary>
    /// Evaluated once, when the class is first used, so a configuration file added later is not
    /// noticed. Using the const below is fine because consts are not part of static initialisation
    /// order.
    /// </summary>
    private static readonly bool IsEnabled = DataProviderHostBuilder.IsHostConfigured(ConfigFile);
    private const string ConfigFile = "juniperSettings.json";

    public static IHostBuilder? Create(string[] args, IServiceProvider mainHostServiceProvider)
    {
        // Callers get null when Juniper is not configured and must skip building that host.
        if (!IsEnabled) return null;
        return DataProviderHostBuilder.Create<JuniperStartup>(args, mainHostServiceProvider, ConfigFile)
            .ConfigureServices((context, services) =>
            {
                // The preload service runs as a hosted service behind an event proxy tied to the
                // main host's service provider.
                services.AddHostedServiceWithEventProxy<JuniperPositionPreloadService, LocationEvent>(
                    mainHostServiceProvider);
                services.Configure<PositionPreloadSettings>(context.Configuration.GetSection("PositionPreloadSettings"));
            })
            .UseSerilog();
    }

    public static void AddJuniperEventHandlers(this IServiceCollection services)
    {
        if (!IsEnabled) return;

        // Registers the proxy singleton for the same service type and LocationEvent type used by
        // the hosted registration in Create.
        services
            .AddJuniperLocationDataAdapters()
            .AddEventProxySingleton<JuniperPositionPreloadService, LocationEvent>();
    }
}
