/*
 * Assembles the main generic host for the location service, with default configuration and
 * logging, console and Windows-service lifetimes, its service registrations, and Serilog
 * configured from the hosting context. Create returns the unbuilt builder so callers can extend
 * it, while Build builds it at once.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;
using Dratavo.DorriRo.LocationService.Hosting.Server;
using Dratavo.DorriRo.LocationService.Hosting.Server.Configuration;
using Dratavo.DorriRo.LocationService.Hosting.Server.Logger;

namespace Dratavo.DorriRo.LocationService.Hosting.Windows;

public static class LocationHostBuilder
{
    public static IHostBuilder Create(string[] args, ILogger? logger = null) =>
        Host.CreateDefaultBuilder(args)
            .UseConsoleLifetime()
            .UseWindowsService()
            .ConfigureAppConfiguration((_, config) => config.AddConfiguration(logger))
            .ConfigureServices(LocationHostDependencies.AddLocationServices)
            .ConfigureServices(builder =>
            {
                // These are singletons so the health checker and Program share one registry of
                // active hosts, and ConfigureServices callbacks run only when the builder is
                // built.
                builder.AddSingleton<IActiveHosts, ActiveHosts>();
                builder.AddSingleton<ILocationServiceHealthChecker, LocationServiceHealthChecker>();
                ServerDependencies.AddCommHandler<ILocationServiceHealthChecker>();
            })
            .UseSerilog(
                configureLogger: (hostingContext, _, loggerConfiguration) => loggerConfiguration.ConfigureLocationLogs(hostingContext));
    public static IHost Build(string[] args, ILogger? logger = null) => Create(args, logger).Build();
}
