using System.Diagnostics.Metrics;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

/// <summary>
/// Static class containing extension methods for IServiceCollection.
/// </summary>
public static class TelemetryDependencies
{
    /// <summary>
    /// Register the <see cref="ITelemetryPublisher"/> in the dependency injection container.
    /// </summary>
    /// <param name="services">The service collection to register.</param>
    /// <param name="meterCommonPrefix">Common prefix for all the meters/kpi sheets.</param>
    /// <returns>The service collection.</returns>
    public static IServiceCollection AddTelemetryPublisher(this IServiceCollection services,
        string meterCommonPrefix = "DRATAVO.")
    {
        services.AddMetrics();
        services.AddSingleton<ITelemetryPublisher>(service => new TelemetryPublisher(
            service.GetRequiredService<IMeterFactory>(),
            meterCommonPrefix));
        return services;
    }
}
