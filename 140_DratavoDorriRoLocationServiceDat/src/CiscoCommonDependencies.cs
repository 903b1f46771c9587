/*
 * Registers the services the Cisco position adapter needs, used by both the web startup and the
 * Firehose host: database and location data access, position event validation, and Cisco location
 * adapters set to the Cisco Spaces server type. It also adds exit event generation run by a hosted
 * service, Firehose connection, conversion and health checking, and two option types bound from
 * configuration sections.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LocationService.Database.Access;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Generators;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position;

/// <summary>
/// ExtensionClass for the dependency injection
/// </summary>
public static class CiscoCommonDependencies
{
    /// <summary>
    /// Adds the Cisco common services.
    /// </summary>
    /// <param name="services">The services.</param>
    /// <param name="configuration">The configuration.</param>
    public static void AddCiscoCommonServices(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddDatabaseAccess();
        services.AddLocationDataAdapters();
        services.AddPositionEventValidation();
        // The server type argument ties these location adapters to Cisco Spaces; no other type is
        // passed here.
        services.AddCiscoLocationDataAdapters(ServerType.CiscoSpaces);
        // Registers the system clock as the single TimeProvider, so services that take a
        // TimeProvider read real time.
        services.AddSingleton(TimeProvider.System);

        // Exit event generator
        services.AddTransient<IExitEventGenerator, CiscoExitEventGenerator>();
        // One telemetry instance serves every consumer of IDataAdapterTelemetry, so all
        // measurements go through the single meter it creates.
        services.AddSingleton<IDataAdapterTelemetry, CiscoTelemetry>();
        // The host starts ExitEventService when the application starts and stops it at shutdown.
        services.AddHostedService<ExitEventService>();

        // Firehose services
        services.AddSingleton<ICiscoFirehoseConnectionFactory, CiscoFirehoseConnectionFactory>();
        services.AddSingleton<ICiscoFirehoseConverter, CiscoFirehoseConverter>();
        services.AddSingleton<IHealthChecker, CiscoFirehoseHealthChecker>();
        // Options are filled from the ExitEventGeneratorSettings section of the configuration
        // passed in.
        services.AddSafeNamedOptionsBinder<ExitEventGeneratorConfig>(configuration.GetSection("ExitEventGeneratorSettings"));

        // Bind to named section for named options pattern
        services.AddSafeNamedOptionsBinder<FirehoseSettings>(configuration.GetSection("FirehoseSettings"));
    }
}
