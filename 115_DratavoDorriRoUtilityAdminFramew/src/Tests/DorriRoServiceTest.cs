/*
 * Checks the help desk host and then its system micro-service health. TestService reports a
 * missing or stopped Windows service as a returned exception, so RunTest can decide whether to
 * throw it. That exception is thrown only for a local-only check with no console host allowed or
 * running. A running service must also have a certificate bound to the configured HTTPS port.
 * Unless one of these checks throws, the "system" micro-service health test runs and is told
 * whether the service check failed.
 */
using System.Diagnostics;
using System.Globalization;

using log4net;

using Dratavo.Cryptography;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.Utilities;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    public class DorriRoServiceTest : BaseTest
    {
        /// <summary>
        /// Process name looked up by IsConsoleRunning. It is used only when the console host is
        /// allowed in place of the Windows service.
        /// </summary>
        public const string HelpDeskConsoleProcessName = "Dratavo.DorriRo.Hosting.Console";

        private readonly bool _localServiceOnly;

        private readonly bool _allowConsoleVersion;

        public DorriRoServiceTest(IHelpDeskConfigModel config, bool localServiceOnly) : base(LogManager.GetLogger(typeof(DorriRoServiceTest)))
        {
            Config = config;
            _localServiceOnly = localServiceOnly;
            // The console host stands in for the service only when VerifyDevEnvironment returns
            // true; everywhere else it stays false.
            _allowConsoleVersion = false;

            if (DevEnvironment.VerifyDevEnvironment())
            {
                _allowConsoleVersion = true; // Basically allow this process to run as the console version when in the DevEnvironment
            }
        }

        public override string TestDescription => "HelpDesk Service";

        private IHelpDeskConfigModel Config { get; }

        protected override async Task RunTest()
        {
            var serviceException = TestService();
            if (serviceException != null)
            {
                // A service failure is tolerated when the check is not local-only, or when a dev
                // environment has the console process running. For example, in a dev environment
                // with the console up, the stopped service is ignored and the health check still
                // runs.
                if (_localServiceOnly && (!_allowConsoleVersion || !IsConsoleRunning()))
                {
                    throw serviceException;
                }
            }
            else
            {
                int port = Config.HttpsPort;
                using (var certificateBindingManager = new X509CertificateBindingManager())
                {
                    // No binding for the port means HTTPS cannot be served, so the test fails with
                    // the port number in the message.
                    if (certificateBindingManager.GetBinding(port) == null)
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                            Resources.Error_Certificate_Missing, port));
                    }
                }
            }

            // Single throws if the configuration has no "system" micro-service entry, or more than
            // one.
            var systemConfigSection = Config.MicroServices.Single(x => x.Name == "system");

            HealthCheckSystemServiceTest healthCheckSystemServiceTest
                = new(Config, systemConfigSection, serviceException != null);

            await healthCheckSystemServiceTest.Run();
        }

        #region Service Test

        /// <summary>
        /// Returns rather than throws, so RunTest can tolerate the failure. An uninstalled service
        /// is reported before a stopped one, and null means installed and running.
        /// </summary>
        private static Exception? TestService()
        {
            WindowsServiceTest windowsServiceTest = new(HelpDeskServiceMonitor.HelpDeskServiceName);

            if (!windowsServiceTest.IsInstalled)
            {
                return new InvalidOperationException(Resources.Error_HelpDesk_Service_Not_Installed);
            }

            if (!windowsServiceTest.IsRunning)
            {
                return new InvalidOperationException(Resources.Error_HelpDesk_Service_Not_Running);
            }

            return null;
        }

        private static bool IsConsoleRunning()
        {
            var processesByName = Process.GetProcessesByName(HelpDeskConsoleProcessName);
            // Any positive count of matching processes counts as running.
            return processesByName.Length > 0;
        }

        #endregion
    }
}
