/*
 * Runs the self-hosted services as a hosted background service: the constructor prepares the
 * process (working directory, code page encodings, log4net) and builds a HostBundle. ExecuteAsync
 * starts that bundle's services on a thread-pool thread, and StopAsync disposes the bundle before
 * the base stop logic, so ServiceHost is the state shared between start and stop.
 */
namespace Dratavo.DorriRo.Hosting.Service;

using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using log4net;
using log4net.Config;
using Microsoft.Extensions.Hosting;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Hosting.Service;
using Dratavo.DorriRo.Hosting.Startup;

public class DorriRoService : BackgroundService
{
    /// <summary>
    /// Entries are written under the logger named for the SelfHost Host type, not under this class.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(Dratavo.DorriRo.Framework.SelfHost.Host));

    public DorriRoService()
    {
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

        // Must run before the log4net setup below, because a relative LogConfigFile path is
        // resolved against the current directory, which this sets to the application directory.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        _ = XmlConfigurator.ConfigureAndWatch(new FileInfo(ConfigurationManager.AppSettings["LogConfigFile"]));
        _ = HostBundle.LogVersionInfo();
        ServiceHost = new HostBundle();
    }

    private HostBundle ServiceHost { get; set; }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        Logger.Info($"{nameof(DorriRoService)} is starting...");

        _ = stoppingToken.Register(() => Logger.Info($"{nameof(DorriRoService)} has stopped."));
        if (!stoppingToken.IsCancellationRequested)
        {
            // StartServices is synchronous, so it runs on the thread pool; if it throws, the
            // awaited task faults and so does ExecuteAsync.
            await Task.Run(StartDorriRo, stoppingToken);
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // Need to manually Dispose ServiceHost since .NET doesn't call it automatically on StopAsync
        // (it only calls it when you "disconnect" from it and stop referencing it) See the code over
        // here:
        // https://github.com/dotnet/extensions/blob/main/src/Hosting/Hosting/src/Internal/Host.cs
        if (!cancellationToken.IsCancellationRequested)
        {
            await DisposeAsync();
        }

        await base.StopAsync(cancellationToken);
    }

    public async ValueTask DisposeAsync()
    {
        await Task.Run(() => ServiceHost?.Dispose());
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
        Logger.Error("An unexpected error occurred.", (Exception)args.ExceptionObject);
        if (args.IsTerminating)
        {
            Logger.Error($"{nameof(DorriRoService)} is terminating.");
        }
    }

    private void StartDorriRo()
    {
        Logger.TraceBegin();

        Logger.Info($"Starting {nameof(DorriRoService)} hosting");

        try
        {
            ServiceHost?.StartServices();
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            // Rethrown after logging so the task awaited in ExecuteAsync faults instead of
            // completing as if the start succeeded.
            throw;
        }
        finally
        {
            Logger.TraceEnd();
        }
    }
}
