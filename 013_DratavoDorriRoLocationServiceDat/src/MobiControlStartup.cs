/*
 * Registers the MobiControl adapter's services: database access, position-event validation,
 * controllers from this assembly built by the container, a system time provider, telemetry and the
 * connection service. Configure sets up HTTP logging and routing, and maps those controllers.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position.Connections;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;
using Dratavo.DorriRo.LocationService.Database.Access;

namespace Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position;

/// <summary>
/// Configures the MobiControl Position adapter.
/// </summary>
public sealed class MobiControlStartup
{
    /// <summary>
    /// Configures the services.
    /// </summary>
    /// <param name="services">The service collection.</param>
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddDatabaseAccess();
        services.AddPositionEventValidation();

        services.AddControllers().AddApplicationPart(GetType().Assembly).AddControllersAsServices();

        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<MobiControlTelemetry>();
        // One MobiControlTelemetry singleton backs both interfaces, so increments through either
        // reach the same instance and meter.
        services.AddSingleton<IDataAdapterTelemetry>(provider => provider.GetRequiredService<MobiControlTelemetry>());
        services.AddSingleton<IMobiControlTelemetry>(provider => provider.GetRequiredService<MobiControlTelemetry>());
        services.AddSingleton<IMobiControlConnectionService, MobiControlConnectionService>();
    }

    /// <summary>
    /// Configures the application.
    /// </summary>
    /// <param name="app">The application.</param>
    public static void Configure(IApplicationBuilder app)
    {
        app.UseHttpLogging();
        app.UseRouting();
        app.UseEndpoints(endpoints => endpoints.MapControllers());
    }
}
