/*
 * Builds the Extreme adapter host with ExtremeStartup and Serilog only when extremeSettings.json
 * is reported as configured; that check runs once at type initialization, and otherwise Create
 * returns null.
 */
using System;
using Microsoft.Extensions.Hosting;
using Serilog;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;

public static class ExtremeHostBuilder {
    private const string ConfigFile = "extremeSettings.json";
    private static readonly bool IsEnabled = DataProviderHostBuilder.IsHostConfigured(ConfigFile);

    public static IHostBuilder? Create(string[] args, IServiceProvider mainHostServiceProvider) {
        return IsEnabled ? DataProviderHostBuilder.Create<ExtremeStartup>(args, mainHostServiceProvider, ConfigFile).UseSerilog() : null;
    }
}
