/*
 * Runs the process as a Windows service whose start builds a generic host with DorriRoService as
 * its only hosted service, starts it, and then blocks for up to 30 seconds for
 * Framework.SelfHost.Host.FinishedStartServices to complete. Main sets up process-wide exception
 * logging and log4net before handing control to ServiceBase.Run, which calls OnStart and OnStop. A
 * fault on the start-services task, a cancelled host start and a normal stop all reach
 * CleanupAndWait, and its shared flag lets only the first caller stop and dispose the host.
 * Startup failures go to log4net and the Windows event log before the process exits with code 1.
 */
namespace Dratavo.DorriRo.Hosting.Service
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.ServiceProcess;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using log4net;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;

    /// <summary>
    /// The main class runs the DorriRo service.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

        internal static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
            {
                Logger.Error("An unexpected error occurred.", (Exception)eventArgs.ExceptionObject);
                Logger.ErrorFormat("Runtime Terminating: {0}.", eventArgs.IsTerminating);
            };

            // Marking the exception as observed means a faulted task that nobody awaited is logged
            // here and does not escalate when it is finalized.
            TaskScheduler.UnobservedTaskException += (_, eventArgs) =>
            {
                Logger.Error("An unobserved task exception occurred.", eventArgs.Exception);
                eventArgs.SetObserved();
            };

            // Makes legacy code-page encodings available through Encoding.GetEncoding, which .NET
            // does not provide by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var logConfigfile = new FileInfo(Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["LogConfigFile"]));
            // ConfigureAndWatch applies the log4net configuration again whenever the file changes.
            _ = log4net.Config.XmlConfigurator.ConfigureAndWatch(logConfigfile);

            using var service = new Service();
            // Blocks until the service control manager stops the service, and calls OnStart and
            // OnStop along the way.
            ServiceBase.Run(service);
        }

        internal static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureServices((hostContext, services) => services.AddHostedService<DorriRoService>());

        public class Service : ServiceBase
        {
            private IHost _host;
            private int _cleanupCounter;

            public Service()
            {
                // The process name becomes both the service name and the event log source that
                // EventLogInstaller writes to.
                ServiceName = Process.GetCurrentProcess().ProcessName;
            }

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

                    var finishedStartServices = Framework.SelfHost.Host.FinishedStartServices.Task;
                    // Because of OnlyOnFaulted, success or cancellation never reach
                    // OnHostingStopped, and a fault ends the process with exit code 1.
                    _ = finishedStartServices.ContinueWith(
                        t => OnHostingStopped(t.Exception),
                        CancellationToken.None,
                        TaskContinuationOptions.OnlyOnFaulted,
                        TaskScheduler.Default);

                    // Waiting on the task's handle blocks without throwing when the task faults.
                    // After 30000 ms the method only logs a warning and still reports the service
                    // as started.
                    if (!((IAsyncResult)finishedStartServices).AsyncWaitHandle.WaitOne(30000))
                    {
                        Logger.Warn("Service.OnStart(): failed to wait for Host.StartServices");
                    }
                }
                catch (OperationCanceledException ex)
                {
                    Logger.Error("The DorriRoService is stopped: caught exception: " + ex.Message);
                    EventLogInstaller("The DorriRoService is stopped: caught exception: " + ex.Message);

                    CleanupAndWait();
                    Environment.Exit(1);
                    return;
                }

                base.OnStart(args);
            }

            protected override void OnStop()
            {
                _ = LogManager.Flush(5000);

                CleanupAndWait();

                base.OnStop();
            }

            private void OnHostingStopped(Exception ex)
            {
                try
                {
                    Logger.Fatal("DorriRoService failed to start services. Exiting.", ex);
                    EventLogInstaller("The DorriRoService failed to start services: " + ex?.GetBaseException().Message);

                    _ = LogManager.Flush(5000);

                    CleanupAndWait();
                }
                finally
                {
                    Environment.Exit(1);
                }
            }

            /// <summary>
            /// Interlocked.Exchange sets the flag to 1 and returns its previous value, so only the
            /// first caller among OnStop, OnHostingStopped and the start failure path stops and
            /// disposes the host. Each later call returns at once, and the stop is waited on for at
            /// most 5000 ms.
            /// </summary>
            private void CleanupAndWait()
            {
                if (Interlocked.Exchange(ref _cleanupCounter, 1) != 0)
                {
                    return;
                }

                _ = _host.StopAsync().Wait(5000);
                _host.Dispose();
            }

            private void EventLogInstaller(string message)
            {
                // The source is created under the Service log the first time an error entry is
                // written.
                if (!EventLog.SourceExists(ServiceName))
                {
                    EventLog.CreateEventSource(ServiceName, "Service");
                }

                EventLog.WriteEntry(ServiceName, message, EventLogEntryType.Error);
            }
        }
    }
}
