/*
 * Requests the hosted file server URI and fails on a non-success HTTP status. The handler accepts
 * every server certificate, so the request completes, and records whether the certificate
 * validated. A certificate problem is then raised as a WarningException only after the response
 * succeeds. A missing FileServerConfig fails first with NotConfiguredException.
 */
using System.ComponentModel;
using System.Globalization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Exceptions;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    public class WebConsoleTest : BaseTest
    {
        private readonly IHelpDeskConfigModel _config;

        public WebConsoleTest(IHelpDeskConfigModel config) : base(LogManager.GetLogger(typeof(WebConsoleTest)))
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public override string TestDescription => "Web Console";

        protected override async Task RunTest()
        {
            if (_config.FileServerConfig == null)
            {
                throw new NotConfiguredException(Resources.WebConsole_Not_Configured);
            }

            // The true argument is passed through to GetHostedServiceUri unchanged.
            var uri = new Uri(_config.GetHostedServiceUri(_config.FileServerConfig, true));
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls13;
            // Starts as true, so a request that never raises the validation callback is not
            // flagged.
            var serverCertificateValidated = true;

            using var httpClientHandler = new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = new Func<HttpRequestMessage, X509Certificate2?, X509Chain?, SslPolicyErrors, bool>(
                    (HttpRequestMessage sender, X509Certificate2? certificate, X509Chain? chain, SslPolicyErrors errors) => {
                        serverCertificateValidated = errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateNameMismatch && uri.IsLoopback;
                        return true; // Accept any server certificate
                    })
            };

            using HttpClient client = new(httpClientHandler);
            using var responseMessage = await client.GetAsync(uri);

            // HTTP failure is checked first, so a failed request is reported as an error rather
            // than a certificate warning.
            if (!responseMessage.IsSuccessStatusCode)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                    Resources.Error_RestApi, (int)responseMessage.StatusCode,
                    BasicConnection.HttpErrorCodeToString(responseMessage.StatusCode, responseMessage.ReasonPhrase)));
            }

            // The flag was set by the callback during the handshake, which finished before
            // GetAsync returned.
            if (!serverCertificateValidated)
            {
                throw new WarningException(Resources.Warning_InvalidServerCertificate);
            }
        }
    }
}
