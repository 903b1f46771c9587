/*
 * Starts the admin utility. It builds one Unity container and publishes it through
 * ContainerLocator, then hands any command-line arguments to CliHelper. If the process is not
 * running as administrator, it relaunches itself elevated. It then applies an optional culture
 * from the Culture app setting, loads log4net settings from config\loggingAdmin.config and runs
 * the Bootstrapper on the same container. Unhandled dispatcher exceptions are logged, reported in
 * a message box and end the application.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using log4net;
using log4net.Config;

using Dratavo.DorriRo.Utility.Admin.Application.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;

using Unity;

namespace Dratavo.DorriRo.Utility.Admin.Application
{
    /// <summary>
    /// Prism based application class.
    /// </summary>
    public partial class App
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(App));

        /// <summary>
        /// Gets called when the application starts.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var unityContainer = new Unity.UnityContainer();
            ContainerLocator.CurrentContainer = unityContainer;
            // The container is registered as its own IUnityContainer, so anything resolving that
            // interface gets this same instance, which is later handed to the Bootstrapper.
            unityContainer.RegisterInstance(typeof(IUnityContainer), unityContainer);

            this.ParseCommandLineArguments(e.Args);

            // A non-elevated instance exits here after launching its elevated copy, so the
            // culture, logging and bootstrapping below run only in the elevated process, or in
            // this one if the relaunch failed.
            this.EnsureRunningAsAdministrator();
            
            var dorriroCultureString = ConfigurationManager.AppSettings["Culture"];
            if (!string.IsNullOrEmpty(dorriroCultureString))
            {
                // GetCultureInfo throws CultureNotFoundException for an unknown name, and nothing
                // here catches it.
                var dorriroCulture = CultureInfo.GetCultureInfo(dorriroCultureString);
                Thread.CurrentThread.CurrentCulture = dorriroCulture;
                Thread.CurrentThread.CurrentUICulture = dorriroCulture;
            }

            XmlConfigurator.Configure(new FileInfo("config\\loggingAdmin.config"));
            Logger.Info("Starting admin utility");
            DispatcherUnhandledException += this.Application_DispatcherUnhandledException;

            var bootstrapper = new Bootstrapper(unityContainer);
            bootstrapper.Run();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                Logger.Error("An unexpected error occurred.", e.Exception);
                MessageBox.Show(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Application.Properties.Resources.Error_Unhandled_Exception,
                        e.Exception.Message),
                    Application.Properties.Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            catch (Exception exception)
            {
                Logger.Error("Failed while handling exception.", exception);
            }
            finally
            {
                // Runs even when logging or the message box throws. Marking the exception handled
                // stops WPF's default crash, and the application then shuts down instead of
                // continuing.
                e.Handled = true;
                Current.Shutdown();
            }
        }

        private void ParseCommandLineArguments(string[] args)
        {
            if ((args != null) && (args.Length != 0))
            {
                CliHelper.HandleCommandLineParameters(args);
            }
        }

        private void EnsureRunningAsAdministrator()
        {
            if (CliHelper.IsRunningAsAdministrator())
            {
                return;
            }
            var info = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                // On .NET the domain's friendly name is the assembly name without ".exe", which the shell can't start.
                FileName = Environment.ProcessPath,
                Verb = "runas"
            };

            try
            {
                // With UseShellExecute and the runas verb the shell asks for elevation. If the
                // user declines or the start fails, the exception is only written to the console
                // and startup goes on unelevated.
                Process.Start(info);
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
