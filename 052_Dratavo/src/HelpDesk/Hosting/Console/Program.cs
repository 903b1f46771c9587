using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Hosting.Startup;
using log4net;
using log4net.Config;
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Dratavo.HelpDesk.Hosting.Console
{
    /// <summary>
    /// Defines the console application in which a host can run.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class Program
    {
        #region static fields

        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        #endregion

        #region static methods

        /// <summary>
        /// The main entry point for the console application.
        /// </summary>
        internal static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += OnGlobalException;

            //Need to activate the Code Pages Provider for windows cyrillic language encoding
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            XmlConfigurator.ConfigureAndWatch(new FileInfo(ConfigurationManager.AppSettings["LogConfigFile"]));
            log.TraceBegin();
            HostBundle.LogVersionInfo();

            log.Info("Starting service hosting");

            using (var hostServices = new HostBundle())
            {
                hostServices.StartServices();
                System.Console.ReadLine(); // Wait until the user presses the Enter key
            }

            log.TraceEnd();
        }

        private static void OnGlobalException(object sender, UnhandledExceptionEventArgs e)
        {
            log.Error("An unexpected error occurred.", (Exception)e.ExceptionObject);
            log.ErrorFormat("Runtime Terminating: {0}.", e.IsTerminating);
        }

        #endregion
    }
}
