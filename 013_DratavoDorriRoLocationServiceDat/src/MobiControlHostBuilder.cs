/*
 * Builds the adapter host from the shared data-provider builder, passing its startup class, the
 * main host's services and its settings file, then adds Serilog.
 */
using Microsoft.Extensions.Hosting;
using Serilog;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;

namespace Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position;

public static class MobiControlHostBuilder
{
    private const string ConfigFile = "mobiControlSettings.json";

    public static IHostBuilder Create(string[] args, IServiceProvider mainHostServiceProvider) =>
        DataProviderHostBuilder.Create<MobiControlStartup>(args, mainHostServiceProvider, ConfigFile).UseSerilog();
}
