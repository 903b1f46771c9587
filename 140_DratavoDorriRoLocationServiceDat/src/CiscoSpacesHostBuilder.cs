using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Generators;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Framework.Core.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position;

/// <summary>
/// Host builder helper for the Cisco Spaces Dynamic DataProvider.  Uses the
/// web startup when <c>ciscoSettings.json</c> is configured and the Firehose
/// host otherwise, and wires the position preload service and Firehose
/// listener as hosted services with event proxies.
/// </summary>
public static class CiscoSpacesHostBuilder
{
    private const string ConfigFile = "ciscoSettings.json";
    /// <summary>
    /// Evaluated once per process when the type is first used, so a config file that appears later
    /// does not switch the host path.
    /// </summary>
    private static readonly bool IsEnabled = DataProviderHostBuilder.IsHostConfigured(ConfigFile);

    /// <summary>
    /// Creates the host builder.  Selects the web startup or Firehose
    /// configuration path based on whether <c>ciscoSettings.json</c> is configured.
    /// </summary>
    /// <param name="args">The arguments.</param>
    /// <param name="mainHostServiceProvider">The main host service provider.</param>
    /// <returns>A Serilog-enabled <see cref="IHostBuilder"/>.</returns>
    public static IHostBuilder Create(string[] args, IServiceProvider mainHostServiceProvider)
    {
        // Serilog is applied to whichever builder is chosen, so both paths log the same way.
        return (IsEnabled
                ? CreateCiscoSpacesBuilder(args, mainHostServiceProvider)
                : CreateCiscoFirehoseBuilder(args, mainHostServiceProvider)
            ).UseSerilog();
    }

    private static IHostBuilder CreateCiscoSpacesBuilder(
        string[] args,
        IServiceProvider mainHostServiceProvider)
        => DataProviderHostBuilder.Create<CiscoSpacesStartup>(args, mainHostServiceProvider, ConfigFile)
            .ConfigureServices((context, services) =>
            {
                services.AddHostedServiceWithEventProxy<CiscoPositionPreloadService, LocationEvent>(mainHostServiceProvider);
                // Registered as a hosted service in both paths, so Firehose listening starts even
                // when the web startup also takes pushed notifications.
                services.AddHostedServiceWithEventProxy<CiscoFirehoseListener, DataProviderEvent>(mainHostServiceProvider);
                services.Configure<PositionPreloadSettings>(context.Configuration.GetSection("PositionPreloadSettings"));
            });

    private static IHostBuilder CreateCiscoFirehoseBuilder(
        string[] args,
        IServiceProvider mainHostServiceProvider)
        => Host.CreateDefaultBuilder(args)
            .ConfigureServices((context, services) =>
            {
                services.AddMainHostServices(mainHostServiceProvider);
                // The Firehose path has no startup class, so the common services are added here;
                // in the web path CiscoSpacesStartup adds them instead.
                services.AddCiscoCommonServices(context.Configuration);
                services.AddHostedServiceWithEventProxy<CiscoPositionPreloadService, LocationEvent>(mainHostServiceProvider);
                services.AddHostedServiceWithEventProxy<CiscoFirehoseListener, DataProviderEvent>(mainHostServiceProvider);
                // These registrations mirror the web path; a service added to one branch needs
                // adding to the other too.
                services.Configure<PositionPreloadSettings>(context.Configuration.GetSection("PositionPreloadSettings"));
            })
            .ConfigureAppConfiguration((context, builder) =>
                DataProviderHostBuilder.AddConfigFiles(builder, context.HostingEnvironment, ConfigFile));

    /// <summary>
    /// Adds the Cisco event handlers.
    /// </summary>
    /// <param name="services">The services.</param>
    public static void AddCiscoEventHandlers(this IServiceCollection services)
    {
        // Event proxies are registered whether or not ciscoSettings.json is configured, so the
        // hosted services in either path have one.
        services.AddEventProxySingleton<CiscoFirehoseListener, DataProviderEvent>();
        services.AddEventProxySingleton<CiscoPositionPreloadService, LocationEvent>();

        if (!IsEnabled)
        {
            return;
        }

        // Only when the web host is configured are the location adapters also added to this
        // collection.
        services.AddCiscoLocationDataAdapters(ServerType.CiscoSpaces);
    }
}
