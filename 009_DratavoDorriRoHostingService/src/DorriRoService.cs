/*
 * Wraps a HostBundle as a hosted background service. The constructor prepares the working
 * directory, code-page encodings and log4net, logs version info and creates the bundle. When the
 * host runs, ExecuteAsync starts the bundle's services on a thread-pool thread, and StopAsync
 * disposes the bundle through DisposeAsync. Any exception from starting the services is logged and
 * rethrown, so it faults the task that ExecuteAsync returns.
 */
namespace Dratavo.DorriRo.Hosting.Service
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using log4net;
    using Microsoft.Extensions.Hosting;
    using Dratavo.DorriRo.Framework.Core;
    using Dratavo.DorriRo.Hosting.Startup;

    /// <summary>
    /// BackgroundService allows at any time having a check on the status of the service.
    /// </summary>
    public class DorriRoService : BackgroundService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Framework.SelfHost.Host));

        public DorriRoService()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
            {
                Logger.Error("An unexpected error occurred.", (Exception)eventArgs.ExceptionObject);
                if (eventArgs.IsTerminating)
                {
                    Logger.Error("DorriRoService is terminating.");
                }
            };

            // Setting the current directory first means a relative LogConfigFile path, which is
            // resolved when the FileInfo is created, points into the application folder rather
            // than the directory the service started in.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var logConfigfile = new FileInfo(ConfigurationManager.AppSettings["LogConfigFile"]);
            _ = log4net.Config.XmlConfigurator.ConfigureAndWatch(logConfigfile);

            HostBundle.LogVersionInfo();

            ServiceHost = new HostBundle();
        }

        private HostBundle ServiceHost { get; set; }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Logger.Info("DorriRoService is starting...");
            // The callback only writes a log line, and it runs when the host signals the stopping
            // token.
            stoppingToken.Register(() => Logger.Info("DorriRoService has stopped."));

            if (!stoppingToken.IsCancellationRequested)
            {
                // If the token is cancelled before the delegate starts, the run task ends as
                // cancelled and StartServices never runs.
                await Task.Run(() => StartServices(), stoppingToken);
            }
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // Disposal happens only while the stop token is still uncancelled, so a stop that
            // arrives with an already cancelled token skips it.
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

        private void StartServices()
        {
            Logger.TraceBegin();
            Logger.Info("Starting DorriRoService hosting");
            try
            {
                ServiceHost?.StartServices();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                // Rethrowing after logging lets the failure reach the task returned by
                // ExecuteAsync, so startup does not look successful.
                throw;
            }
            finally
            {
                Logger.TraceEnd();
            }
        }
    }
}
