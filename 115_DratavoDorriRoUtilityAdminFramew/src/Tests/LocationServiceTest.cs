/*
 * Validates the Location Windows service and its ports and certificates, then runs two health
 * checks. The first ensures only one server instance is online; the second calls each enabled data
 * provider API. RunTest runs the blocking service and certificate checks on the thread pool. A
 * missing or stopped service fails the test only when the check is local-only. Otherwise the
 * health checks still run against the configured endpoints. The port and certificate checks run
 * only when the service is installed and running, and any problem they find is thrown.
 */
using System.Globalization;
using System.Net;
using System.Text;

using log4net;

using Newtonsoft.Json;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    public class LocationServiceTest : BaseTest
    {
        private readonly ILocationServiceConfigModel _config;

        private readonly IHelpDeskConfigModel _helpDeskConfig;

        /// <summary>
        /// Source of server records that the multiple-instance check compares against this
        /// machine's ServerId.
        /// </summary>
        private readonly IServiceInstanceRepository _serviceInstanceRepository;
        private readonly HttpClient _httpClient;
        private readonly bool _localServiceOnly;

        /// <summary>
        /// localServiceOnly defaults to true, so by default a missing or stopped local service
        /// fails the test.
        /// </summary>
        public LocationServiceTest(ILocationServiceConfigModel config, IHelpDeskConfigModel helpDeskConfig, HttpClient httpClient,
            IServiceInstanceRepository serviceInstanceRepository, bool localServiceOnly = true) : base(LogManager.GetLogger(typeof(LocationServiceTest)))
        {
            _config = config;
            _helpDeskConfig = helpDeskConfig;
            _httpClient = httpClient;
            _serviceInstanceRepository = serviceInstanceRepository;
            _localServiceOnly = localServiceOnly;

        }

        public override string TestDescription => "Location Service";

        protected override async Task RunTest()
        {
            Exception? serviceException = await Task.Run(TestService);
            if (serviceException is null)
            {
                // Ports and certificates are checked only when the local service is installed and
                // running.
                var portAndCertificateException = await Task.Run(TestPortsAndCertificates);
                if (portAndCertificateException is not null)
                {
                    throw portAndCertificateException;
                }
            }
            else if (_localServiceOnly)
            {
                // When the test is not local-only, a service problem is neither thrown nor
                // reported, and the remote health checks below decide the outcome.
                throw serviceException;
            }

            // The instance check runs before any HTTP call, so a duplicate-instance failure stops
            // the test before the data provider APIs are contacted.
            await PerformMultipleInstancesRunningHealthCheck();
            await PerformDataProviderServicesHealthCheck();
        }

        /// <summary>
        ///This methods makes sure that there are no other (bogus) active instances of LocationService running.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        private async Task PerformMultipleInstancesRunningHealthCheck()
        {
            // Only online servers count; offline records are dropped before comparison.
            List<int> instanceIdList = (await _serviceInstanceRepository.GetServers())
                    .Where(x => x.IsOnline)
                    .Select(x => x.Id).ToList();

            // This machine is counted too, even when its record is not online. A non-numeric
            // ServerId is skipped and only the repository's online servers count. For example,
            // online [3] with ServerId "5" gives [3, 5] and fails, while ServerId "3" leaves [3]
            // and passes.
            if (int.TryParse(_config.ServerId, out int serverId) && !instanceIdList.Contains(serverId))
            {
                instanceIdList.Add(serverId);
            }

            // An empty list or a single entry passes; two or more ids mean another instance is
            // active.
            if (instanceIdList.Count() > 1)
            {
                StringBuilder errorBuilder = new StringBuilder(string.Format(CultureInfo.CurrentCulture,
                    Resources.Error_Multiple_Instances_Running));
                throw new InvalidOperationException(errorBuilder.ToString());
            }
        }

        /// <summary>
        /// Expected conditions come back as an exception. An unexpected exception is logged and
        /// rethrown, so it fails the test even when it is not local-only.
        /// </summary>
        private Exception? TestService()
        {
            try
            {
                WindowsServiceTest windowsServiceTest = new WindowsServiceTest(LocationServiceMonitor.LocationServiceName);
                if (!windowsServiceTest.IsInstalled)
                {
                    Log.Error("Location Service is not installed on this machine and the health test cannot be run on it.");
                    return new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Location_Service_Not_Installed));
                }

                if (!windowsServiceTest.IsRunning)
                {
                    Log.Error("Location Service is not currently running on this machine and the health test cannot be run on it.");

                    StringBuilder stringBuilder = new StringBuilder(string.Format(CultureInfo.CurrentCulture,
                        Resources.Error_Location_Service_Not_Running));

                    // When certificates exist, the plain not-running message is returned.
                    // Otherwise the certificate-missing text is added so both causes show in one
                    // message.
                    if (CertificatesExists())
                    {
                        return new InvalidOperationException(stringBuilder.ToString());
                    }

                    stringBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, " {0}",
                        Resources.Error_Location_Certificate_Missing));
                    return new InvalidOperationException(stringBuilder.ToString());

                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("An unhandled exception occurred while trying to test the Location Service health status.", ex);
                throw;
            }
        }

        private Exception? TestPortsAndCertificates()
        {
            // Ports come from every configured FQDN; a null FQDN list gives a null sequence, which
            // counts as missing.
            var portList = _config.LocationServiceFqdns?.Select(f => f.Port);
            // Fails when there is no FQDN port, or when an enabled data provider has a null port.
            // A provider whose key is missing from DataProviderApiEnabled, or set to false, is not
            // checked.
            if (portList == null || !portList.Any()
                             || _config.DataProviderApiPorts
                                 .Any(p => _config.DataProviderApiEnabled.ContainsKey(p.Key) && _config.DataProviderApiEnabled[p.Key] && p.Value == null))
            {
                Log.Error("Location Service Health Test failed because the Location Service Comm port is invalid.");
                return new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Location_Service_Port_Missing));
            }

            // Ports are checked before certificates, so a port error hides a missing certificate.
            if (!CertificatesExists())
            {
                return new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Location_Certificate_Missing));
            }

            return null;
        }

        private bool CertificatesExists()
        {
            var certProvider = new LocationServiceCertificateProvider(_config, _helpDeskConfig);
            // Both the server and the client certificate must be present; either one missing
            // fails.
            bool certsExists = certProvider.Certificate != null && certProvider.ClientCertificate != null;
            if (!certsExists)
            {
                Log.Error("The required Location Service certificates are not present on this machine. Please check the Location Service tab and generate the missing certificates.");
            }
            return certsExists;
        }

        /// <summary>
        /// This methods performs a health check on the data provider services
        /// </summary>
        /// <exception cref="HttpRequestException"></exception>
        private async Task PerformDataProviderServicesHealthCheck()
        {
            // Port keys without an enabled entry are ignored, matching the ContainsKey guard used
            // in TestPortsAndCertificates.
            foreach (var p in _config.DataProviderApiPorts.Where(p => _config.DataProviderApiEnabled.ContainsKey(p.Key) && _config.DataProviderApiEnabled[p.Key]))
            {
                HttpResponseMessage? responseMessage = null;
                try
                {
                    // Each provider is reached at BaseUrl with only its port replaced. int.Parse
                    // throws on a non-numeric port value.
                    var requestUri = new UriBuilder(_config.BaseUrl) { Port = int.Parse(p.Value) };
                    responseMessage = await _httpClient.GetAsync(requestUri.Uri);
                    // A non-success status is only logged. The body is still read, so the request
                    // fails only if the body does not parse as a version.
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        Log.ErrorFormat("Location Service Health Test failed because the {0} health check returned {1}.", p.Key, responseMessage.StatusCode);
                    }
                    var healthCheckResult = await responseMessage.Content.ReadAsStringAsync();
                    // The body must deserialize to a JSON string holding a version, such as
                    // "1.2.3". The parsed value is discarded because parsing is itself the check.
                    _ = Version.Parse(JsonConvert.DeserializeObject<string>(healthCheckResult) ?? string.Empty);
                }
                catch (HttpRequestException ex)
                {
                    Log.ErrorFormat("Location Service Health Test failed because the {0} health check returned {1} with error {2}.",
                        p.Key, ex.StatusCode, ex.HttpRequestError);
                    // The status comes from the exception first, then the response, and otherwise
                    // 500. For example, a refused connection has no status and no response, so it
                    // is reported as 500 with the exception message as the reason.
                    int statusCode = (int)(ex.StatusCode ?? responseMessage?.StatusCode ?? HttpStatusCode.InternalServerError);
                    string? reason = responseMessage?.ReasonPhrase ?? ex.Message;
                    throw new HttpRequestException(string.Format(CultureInfo.CurrentCulture, Resources.Error_LocationServiceApi,
                        statusCode, BasicConnection.HttpErrorCodeToString((HttpStatusCode)statusCode, reason)));
                }
                catch (InvalidOperationException ex)
                {
                    Log.Error($"Location Service Health Test failed because the {p.Key} health check threw an exception..", ex);
                    throw;
                }
                finally
                {
                    // The response is disposed on success and on each failure path. It stays null
                    // when GetAsync itself throws.
                    responseMessage?.Dispose();
                }
            }
        }
        
    }
}
