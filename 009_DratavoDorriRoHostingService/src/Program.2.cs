/*
 * Entry point that runs the program as a Windows service. Main installs process-wide error
 * logging, registers code page encodings and configures log4net, then hands a Service to
 * ServiceBase.Run, which blocks until the service ends, after which the using declaration disposes
 * it. Service.OnStart builds a generic host whose only hosted service is DorriRoService, starts it
 * and waits for the SelfHost start signal. OnStop flushes logs, then stops and disposes that host.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;

using log4net;
using log4net.Config;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Dratavo.DorriRo.Hosting.Service;

namespace Dratavo.DorriRo.Hosting.Service;

[ExcludeFromCodeCoverage]
internal static class Program
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

    internal static void Main(string[] args)
    {
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += (_, eventArgs) =>
        {
            Logger.Error("An unobserved task exception occurred.", eventArgs.Exception);
            // Marking the exception observed keeps the runtime from escalating it once it has been
            // logged.
            eventArgs.SetObserved();
        };

        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Throws if the LogConfigFile app setting is missing, because Path.Combine rejects a null
        // path. A relative path resolves against the application directory.
        _ = XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["LogConfigFile"])));

        using var dorriRoService = new Service();
        ServiceBase.Run(dorriRoService);
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
        Logger.Error("An unexpected error occurred.", (Exception)args.ExceptionObject);
        Logger.ErrorFormat("Runtime Terminating: {0}.", args.IsTerminating);
    }

    /// <summary>
    /// DorriRoService is the only hosted service; the default builder supplies configuration and
    /// lifetime.
    /// </summary>
    internal static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureServices((hostContext, services) => services.AddHostedService<DorriRoService>());

    public class Service : ServiceBase
    {
        private IHost _host;

        /// <summary>
        /// The service takes the running executable's process name, which WriteEventLog also uses
        /// as its event source.
        /// </summary>
        public Service() => ServiceName = Process.GetCurrentProcess().ProcessName;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _host?.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnStart(string[] args)
        {
            _host = CreateHostBuilder(args).Build();
            try
            {
                _host.Start();

                // Start returns once the hosted services have started, but StartServices runs on a
                // thread-pool thread. This waits up to 30 seconds on the FinishedStartServices
                // handle, and on timeout it only logs a warning and carries on starting.
                if (!Dratavo.DorriRo.Framework.SelfHost.Host.FinishedStartServices.WaitOne(30000))
                {
                    Logger.Warn("Service.OnStart(): failed to wait for Host.StartServices");
                }
            }
            catch (OperationCanceledException exception)
            {
                string eventLogEntry = $"The {nameof(DorriRoService)} is stopped: caught exception: {exception.Message}";

                Logger.Error(eventLogEntry);
                WriteEventLog(eventLogEntry);

                // Stopping is limited to 5 seconds and its result is ignored, so the process
                // reaches exit code 1 even if a hosted service hangs.
                _ = _host.StopAsync().Wait(TimeSpan.FromSeconds(5));
                _host.Dispose();
                Environment.Exit(1);
            }
            base.OnStart(args);
        }

        protected override void OnStop()
        {
            // Log4net gets up to 5000 ms to flush buffered entries before the host shuts down.
            _ = LogManager.Flush((int)TimeSpan.FromSeconds(5).TotalMilliseconds);
            _ = _host.StopAsync().Wait(TimeSpan.FromSeconds(5));
            _host.Dispose();

            base.OnStop();
        }

        private void WriteEventLog(string entry)
        {
            // The source is created in the log named Service the first time it is needed and
            // reused after that.
            if (!EventLog.SourceExists(ServiceName))
            {
                EventLog.CreateEventSource(ServiceName, "Service");
            }

            EventLog.WriteEntry(ServiceName, entry, EventLogEntryType.Error);
        }
    }    
}
