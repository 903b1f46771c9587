/*
 * Runs the tunnel listener inside a generic host that can act as a Windows service, with a memory
 * cache, a singleton tunnel service and a hosted worker registered. Main first pins the working
 * directory, enables code-page encodings and loads log4net settings. It then builds the host,
 * starts it and blocks until shutdown. Any exception from building or running goes through a
 * fallback chain: the host's logger, then the Windows event log, then standard error. The exit
 * code is 0 after a normal shutdown and 1 after a failure.
 */
using System;
using System.IO;
using System.Text;
using System.Configuration;
using System.Diagnostics;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

using log4net.Config;
using Dratavo.DorriRo.Tunnel.Service;

namespace Dratavo.DorriRo.Tunnel.Service.Host;

public class Program
{
    /// <summary>
    /// Falls back to the fixed name when the assembly has no name, so event log writes always have
    /// a source.
    /// </summary>
    private static readonly string EventLogSource =
        typeof(Program).Assembly.GetName().Name ?? "Dratavo.DorriRo.Tunnel.Service.Host";

    private const string FatalMessage = "Tunnel Service host terminated unexpectedly.";

    public static int Main(string[] args)
    {
        // Required for Windows service pathing and relative log paths.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

        // Make legacy code page encodings available on modern .NET.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        // Reads the file named by the LogConfigFile app setting and reloads it on change; a
        // relative path resolves against the base directory set above.
        XmlConfigurator.ConfigureAndWatch(
            new FileInfo(ConfigurationManager.AppSettings["LogConfigFile"]));

        // Declared outside the try so catch and finally can reach it; it stays null if Build
        // throws, which sends LogFatal past the host logger.
        IHost? host = null;

        try
        {
            host = CreateHostBuilder(args).Build();
            host.Start();
            host.WaitForShutdown();
            return 0;
        }
        catch (Exception ex)
        {
            // Critical startup/runtime failure: log first, then exit non-zero.
            LogFatal(host, ex);
            return 1;
        }
        finally
        {
            // The catch runs before this finally, so the host logger is still usable when LogFatal
            // runs.
            host?.Dispose();
        }
    }

    private static void LogFatal(IHost? host, Exception ex)
    {
        // Prefer the configured host logger when it is already available.
        if (TryLogCritical(host, ex))
            return;

        var fatalText = $"{FatalMessage}{Environment.NewLine}{ex}";

        try
        {
            // The Event Log works even if no console is attached.
            EventLog.WriteEntry(EventLogSource, fatalText, EventLogEntryType.Error);
        }
        catch (Exception eventLogEx)
        {
            Console.Error.WriteLine(fatalText);
            Console.Error.WriteLine("Writing to the Event Log failed: " + eventLogEx.Message);
        }
    }

    /// <summary>
    /// Returns false when there is no host, no logger or logging throws, so a logging failure never
    /// hides the original exception.
    /// </summary>
    private static bool TryLogCritical(IHost? host, Exception ex)
    {
        try
        {
            var logger = host?.Services.GetService<ILogger<Program>>();
            if (logger is null)
                return false;

            logger.LogCritical(ex, FatalMessage);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static IHostBuilder CreateHostBuilder(string[] args)
    {
        // UseWindowsService switches to service-controlled lifetime only when running under the
        // service manager; otherwise console behaviour is kept.
        return Microsoft.Extensions.Hosting.Host
            .CreateDefaultBuilder(args)
            .UseWindowsService()
            .ConfigureServices((hostContext, services) =>
            {
                // Add the memory cache service.
                services.AddMemoryCache();
                // Register the HTTP tunnel singleton.
                services.AddSingleton<IHttpTunnelService, HttpTunnelService>();
                // Add the background worker that will run the HTTP listener.
                services.AddHostedService<Worker>();
            });
    }
}
