/*
 * Console host for the service bundle: it logs unhandled exceptions, enables code-page encodings,
 * configures log4net from the file named by the LogConfigFile app setting, and logs version info.
 * It then starts the services and keeps them running until a line is read from standard input, and
 * disposing the host ends them.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using log4net;
using log4net.Config;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Hosting.Startup;

namespace Dratavo.DorriRo.Hosting.Console
{
    [ExcludeFromCodeCoverage]
    internal static class Program
    {
        private const int FlushThresholdMilliseconds = 1000;

        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        internal static void Main()
        {
            // Subscribed first so failures in any later startup step still reach the log.
            AppDomain.CurrentDomain.UnhandledException += WriteUnhandledExceptionDetailsToLogOnUnhandledException;

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // ConfigureAndWatch also reloads logging settings whenever that file changes.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(ConfigurationManager.AppSettings["LogConfigFile"]));
            log.TraceBegin();

            HostBundle.LogVersionInfo();

            log.Info("Starting service hosting");
            using (var host = new HostBundle())
            {
                host.StartServices();

                // Blocks until Enter or end of input; leaving the using block then disposes the
                // host.
                System.Console.ReadLine();
            }

            log.TraceEnd();
        }

        private static void WriteUnhandledExceptionDetailsToLogOnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            log.Error("An unexpected error occurred.", (Exception)args.ExceptionObject);
            log.ErrorFormat("Runtime Terminating: {0}.", args.IsTerminating);
            // Waits up to 1000 ms for buffered appenders to write before the runtime may
            // terminate.
            LogManager.Flush(FlushThresholdMilliseconds);
        }
    }
}
