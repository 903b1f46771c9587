/*
 * Starts the location service: it builds a logger from appsettings.json, builds the main host, and
 * then builds the vendor hosts on top of the main host's service provider. Every host that exists
 * is registered in the main host's active-host registry, and all of them run side by side. The
 * process waits until the first host ends, then either logs and throws if any host has faulted or
 * stops the main host.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position;
using Dratavo.DorriRo.LocationService.Hosting.Windows;

internal class Program
{
    private static async Task Main(string[] args)
    {
        ILogger log;
        try
        {
            var logConfig = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", optional: true)
                .Build();

            log = new LoggerConfiguration()
                .ReadFrom.Configuration(logConfig)
                .WriteTo.Console()
                .CreateLogger();
        }
        catch (Exception e)
        {
            // The fallback logger writes only to the console, so the configuration failure is
            // still recorded before the service aborts.
            log = new LoggerConfiguration()
                .WriteTo.Console(outputTemplate: "{Timestamp:HH:mm:ss.fffz} <{ThreadId}> [{Level:u3}] {Message:lj}{Scope}{NewLine}{Exception}")
                .CreateLogger();
            log.Fatal(e, "Location service shut down due to configuration failure in the main host (appsettings.json is not valid).");
            throw new Exception("Shutting down Service due to the Invalid Configuration (appsettings.json).");
        }
        var mainHost = LocationHostBuilder.Build(args, log);

        // A builder whose Create returns null gives a null host through ?., and such entries stay
        // in the list but are skipped by the registry and the run loop.
        List<(string hostName, IHost? host)> hostsToRun = new(6)
        {
            new("Location Service", mainHost),
            new("MobiControl Service", MobiControlHostBuilder.Create(args, mainHost.Services)?.Build()),
            new("Cisco Spaces Service", CiscoSpacesHostBuilder.Create(args, mainHost.Services)?.Build()),
            new("Extreme Networks Service", ExtremeHostBuilder.Create(args, mainHost.Services)?.Build()),
            new("Juniper Networks Service", JuniperHostBuilder.Create(args, mainHost.Services)?.Build()),
            new("Aruba Central Service", ArubaHostBuilder.Build(args, mainHost.Services))
        };
        IActiveHosts activeHosts = mainHost.Services.GetRequiredService<IActiveHosts>();
        activeHosts.AddHosts(hostsToRun);

        var hostTasks = hostsToRun
            .Where(item => item.host is not null)
            .Select(item => (item.hostName, task: item.host!.RunAsync()))
            .ToList();
        // WhenAny does not throw for a faulted task, so it only returns when the first host ends,
        // and faults are read afterwards.
        await Task.WhenAny(hostTasks.Select(t => t.task));

        bool hasException = false;
        // Only tasks already faulted at this moment are reported, and hosts that are still running
        // are not inspected.
        foreach (var failedHost in hostTasks.Where(task => task.task.Exception is not null))
        {
            log.Fatal(failedHost.task.Exception, "Location service shut down due to failure in {HostName}.", failedHost.hostName);
            hasException = true;
        }

        if (hasException)
        {
            throw new Exception("Shutting down Service due to the Caught Exception.");
        }
        await mainHost.StopAsync();
    }
}
