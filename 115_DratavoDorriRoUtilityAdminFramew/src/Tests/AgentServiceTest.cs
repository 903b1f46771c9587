/*
 * Troubleshoots the Agent service in up to three stages and reports failure by throwing. RunTest
 * first checks on a worker thread that the local Windows service is installed and running. If that
 * check fails, it rethrows only when the test is limited to the local service; otherwise it goes
 * straight to the health check. When the service is fine, it checks the configured port and that a
 * certificate can be found. Unless an earlier stage threw, it then calls the HealthCheck endpoint
 * of the deviceAnalysisRestApi REST API, and a non-Ok status, an unreadable body or an HTTP error
 * becomes an exception.
 */
using Dratavo.DorriRo.Framework.Client;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    /// <summary>
    /// Performs troubleshooting test for Agent service
    /// </summary>
    public class AgentServiceTest : BaseTest
    {
        private readonly IAgentServiceConfigModel _config;
        private readonly IHelpDeskConfigModel _helpDeskConfig;
        /// <summary>
        /// When true, a failing local service check is fatal. When false, that failure is ignored
        /// and the REST health check still runs.
        /// </summary>
        private readonly bool _localServiceOnly;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="config">agent service configuration</param>
        /// <param name="helpDeskConfig">helpdesk configuration</param>
        /// <param name="localServiceOnly">flag, indicating whether to inspect locally installed service</param>
        public AgentServiceTest(
            IAgentServiceConfigModel config,
            IHelpDeskConfigModel helpDeskConfig,
            bool localServiceOnly = true)
            : base(LogManager.GetLogger(typeof (AgentServiceTest)))
        {
            _config = config;
            _helpDeskConfig = helpDeskConfig;
            _localServiceOnly = localServiceOnly;
        }

        /// <summary>
        /// Returns the test description
        /// </summary>
        public override string TestDescription
        {
            get { return "Agent Service"; }
        }

        /// <summary>
        /// Runs the test for Agent service
        /// </summary>
        protected override async Task RunTest()
        {
            // TestService returns its exception and does not throw it, so RunTest can decide
            // whether the failure matters. Task.Run moves the service and certificate lookups onto
            // a thread-pool thread.
            var exception = await Task.Run(() => TestService());
            if (exception != null)
            {
                // With _localServiceOnly false, the exception is dropped. The port and certificate
                // stage is skipped as well, because it runs only in the else branch.
                if (_localServiceOnly)
                {
                    throw exception;
                }
            }
            else
            {
                exception = await Task.Run(() => TestPortAndCertificate());
                if (exception != null)
                {
                    throw exception;
                }
            }

            await PerformHealthCheck();
        }

        /// <summary>
        /// Returns null when the service is installed and running. A stopped service gives one
        /// exception; its message also notes a missing certificate when none is found.
        /// </summary>
        private Exception TestService()
        {
            var serviceTest = new WindowsServiceTest(AgentServiceMonitor.AgentServiceName);
            if (!serviceTest.IsInstalled)
            {
                return new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Agent_Service_Not_Installed));
            }

            if (!serviceTest.IsRunning)
            {
                // The missing-certificate text is appended to the not-running message with a
                // leading space, and AppendLine adds a newline after it.
                var sb = new StringBuilder(string.Format(CultureInfo.CurrentCulture, Resources.Error_Agent_Service_Not_Running));
                if (!CertificateExists())
                {
                    sb.AppendLine(string.Format(CultureInfo.CurrentCulture, " {0}", Resources.Error_Agent_Certificate_Missing));
                }

                return new InvalidOperationException(sb.ToString());
            }

            return null;
        }

        private Exception TestPortAndCertificate()
        {
            // A port of 0 is treated as unset in the agent configuration.
            if (_config.Port == 0)
            {
                return new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Agent_Service_Port_Missing));
            }

            if (!CertificateExists())
            {
                return new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Agent_Certificate_Missing));
            }

            return null;
        }

        private bool CertificateExists()
        {
            // A new provider is built from the two configurations on every call, so TestService
            // and TestPortAndCertificate each do their own lookup.
            var certificateProvider = new AgentCertificateProvider(_config, _helpDeskConfig);
            return certificateProvider.Certificate != null;
        }

        private async Task PerformHealthCheck()
        {
            IRestApiConfig restApiConfig;
            try
            {
                // An InvalidOperationException from GetConfig is reported as a NotFoundException
                // that names the REST API that could not be resolved.
                restApiConfig = _helpDeskConfig.RestApis.GetConfig("deviceAnalysisRestApi");
            }
            catch (InvalidOperationException)
            {
                throw new NotFoundException(
                    string.Format(CultureInfo.CurrentCulture,
                                  Resources.Error_HealthCheck_RestApi_Not_Found,
                                  "deviceAnalysisRestApi"));
            }

            var connection = new BasicConnection(restApiConfig);
            // Asks the HealthCheck endpoint only for checks of the externalService type.
            var parameters = new Dictionary<string, object>
            {
                { "types", "externalService" }
            };

            var response = await connection.Connection.HttpGetAsync("HealthCheck", parameters);
            // The body is read before the status is checked. On success it is parsed; on failure
            // it is logged at debug level.
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                var exceptions = new List<Exception>();
                try
                {
                    // The body is parsed into a HealthCheckResult. Any status other than Ok
                    // becomes an exception carrying the result's message, and a body that is not
                    // valid JSON becomes a format error.
                    var result = responseContent.ToObject().ToObject<HealthCheckResult>();

                    if (result.Status != HealthStatus.Ok)
                    {
                        exceptions.Add(new InvalidOperationException(result.Message));
                    }
                }
                catch (JsonReaderException)
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Dratavo.DorriRo.Framework.Client.Properties.Resources.HealthCheck_RestApi_Format_Error));
                }

                // At most one exception can be collected here, from a non-Ok status. It is thrown
                // inside an AggregateException with an empty message.
                if (exceptions.Any())
                {
                    throw new AggregateException(string.Empty, exceptions);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(responseContent))
                {
                    Log.Debug($"Got response with code {response.StatusCode}: {responseContent}");
                }
                // The error message holds the numeric status code and the text from
                // HttpErrorCodeToString, which receives both the status code and the server's
                // reason phrase.
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.Error_RestApi,
                                                  (int)response.StatusCode,
                                                  BasicConnection.HttpErrorCodeToString(response.StatusCode, response.ReasonPhrase)));
            }
        }
    }
}
