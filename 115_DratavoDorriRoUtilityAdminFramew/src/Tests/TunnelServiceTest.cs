/*
 * Checks the tunnel Windows service, then asks the system REST API for the health of
 * "externalService". A missing or stopped service fails the test only when local-only; otherwise
 * the remote health check still runs. An unhealthy response without child results throws its own
 * message. With child results, only unhealthy children are raised, singly or as an
 * AggregateException.
 */
using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    public class TunnelServiceTest : BaseTest
    {
        private readonly IHelpDeskConfigModel _helpDeskConfig;

        private readonly bool _localServiceOnly;

        public TunnelServiceTest(IHelpDeskConfigModel helpDeskConfig, bool localServiceOnly) : base(LogManager.GetLogger(typeof(TunnelServiceTest)))
        {
            _helpDeskConfig = helpDeskConfig;
            _localServiceOnly = localServiceOnly;
        }

        public override string TestDescription => "Tunnel Service";

        protected override async Task RunTest()
        {
            // The blocking service query runs on the thread pool.
            var serviceException = await Task.Run(TestService);
            if (serviceException != null && _localServiceOnly)
            {
                throw serviceException;
            }

            await PerformHealthCheck();
        }

        /// <summary>
        /// Installation is checked before running state, so an uninstalled service always reports
        /// not installed. Null means installed and running.
        /// </summary>
        private static Exception? TestService()
        {
            WindowsServiceTest windowsServiceTest = new(TunnelServiceMonitor.TunnelServiceName);

            if (!windowsServiceTest.IsInstalled)
            {
                return new InvalidOperationException(Resources.Error_Tunnel_Service_Not_Installed);
            }

            if (!windowsServiceTest.IsRunning)
            {
                return new InvalidOperationException(Resources.Error_Tunnel_Service_Not_Running);
            }

            return null;
        }

        private async Task PerformHealthCheck()
        {
            var systemRestApiConfig = _helpDeskConfig.RestApis.GetConfig("systemRestApi");
            var client = new BasicConnection(systemRestApiConfig);
            var data = new[]{"externalService"};
            var response = await client.HealthCheck(data);
            if (response.Status != HealthStatus.Healthy)
            {
                // Without child results, the top-level message is the only detail available.
                if (response.Results is null)
                {
                    throw new InvalidOperationException(response.Message);
                }

                var list = new List<Exception>();
                foreach (HealthCheckResult result in response.Results)
                {
                    if (result.Status != HealthStatus.Healthy)
                    {
                        var exception = new InvalidOperationException(result.Message);
                        list.Add(exception);
                    }
                }

                // An unhealthy top-level status with every child healthy is treated as a pass.
                if (list.Count == 0)
                {
                    return;
                }

                // One failure is thrown directly to keep its message; several are wrapped in an
                // AggregateException with an empty message.
                throw list.Count > 1 ? new AggregateException(string.Empty, list) : list[0];
            }
        }
    }
}
