/*
 * Requests access tokens from the remote "Token" endpoint with the password grant, and checks that
 * this endpoint and the web console answer. RequestToken and the token probe both go through
 * CreateContent, which places Basic client credentials on the shared connection and builds the
 * form body, then POST to "Token" on that connection. HealthCheck runs the web console probe and
 * then the token probe, and folds both into one aggregate result. The token probe is meant to be
 * rejected, so a 400 reply still counts as reachable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Client;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Client.Properties;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.MobiControl.Client
{
    internal class McPublicServiceClientTokenRequestHelper
    {
        /// <summary>
        /// Status codes the token probe accepts as healthy in addition to any 2xx. Contains scans
        /// this list on every probe, so further codes can be added here.
        /// </summary>
        private static readonly List<HttpStatusCode> HealthCheckSuccessStatuses = new List<HttpStatusCode>()
        {
            HttpStatusCode.BadRequest // Not the greatest for health check, but hitting the MC token endpoint without credentials just bounces us back out with a 400
        };

        public McPublicServiceClientTokenRequestHelper(IRestApiConnection connection)
        {
            Connection = connection;
        }

        private IRestApiConnection Connection { get; }

        /// <summary>
        /// Joins the client id and secret hash as "id:secret" with invariant culture and
        /// Base64-encodes the pair. It sets the result on the connection as a Basic token, then
        /// returns the password-grant form body. The header is set on the shared connection, not in
        /// the returned content, so this must be called before the POST that depends on it.
        /// </summary>
        private FormUrlEncodedContent CreateContent(string authenticatingClientId, string clientSecretHash, string userName, string password)
        {
            var combinedValue = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", authenticatingClientId, clientSecretHash);
            var encodedCombinedValue = Base64Encoder.Encode(combinedValue);

            Connection.ApplyToken(encodedCombinedValue, "Basic");

            var content = new Dictionary<string, string>();
            content.Add("grant_type", "password");
            content.Add("username", userName);
            content.Add("password", password);

            return new FormUrlEncodedContent(content);
        }

        public async Task<HealthCheckResult> HealthCheck()
        {
            var config = Connection.RestApiConfig;
            // The built Uri only feeds the web console messages. It keeps BaseUri but swaps in
            // PortNumber, so a base on port 80 with PortNumber 8443 is reported on 8443.
            UriBuilder uriBuilder = new UriBuilder(config.BaseUri)
            {
                Port = config.PortNumber
            };

            var healthChecks = new List<HealthCheckResult>();
            // The probes are awaited one after the other, web console first. Both run even when
            // the first is unhealthy, and the overall status comes from GetAggregatedStatus over
            // the two results.
            healthChecks.Add(await HealthCheckWebConsole(uriBuilder.Uri));
            healthChecks.Add(await HealthCheckMcToken());

            return new HealthCheckResult()
            {
                Name = config.Name,
                Type = "aggregate",
                Results = healthChecks,
                Status = HealthCheckResult.GetAggregatedStatus(healthChecks)
            };
        }

        public async Task<JsonWebTokenResponse> RequestToken(JwtAudience authCredentials, string userName, string password)
        {
            // The audience's Base64Secret is passed as the secret hash. The form content and the
            // response are disposed when the using blocks end.
            using (var content = CreateContent(authCredentials.ClientId, authCredentials.Base64Secret, userName, password))
            using (var tokenResponse = await Connection.HttpPostAsync("Token", content))
            {
                tokenResponse.EnsureRestSuccessStatusCode();
                // The body is read as a JsonWebTokenResponse only after
                // EnsureRestSuccessStatusCode has checked the status.
                return await tokenResponse.Content.ReadAsAsync<JsonWebTokenResponse>();
            }
        }

        private async Task<HealthCheckResult> HealthCheckMcToken()
        {
            using (var content = CreateHealthCheckContent())
            using (var response = await Connection.HttpPostAsync("Token", content))
            {
                // Healthy on any 2xx or a listed code. Example: a 400 reply passes through the
                // list, while a 401 fails both tests and yields Unhealthy, with 401 and
                // Unauthorized in the message.
                if (HealthCheckSuccessStatuses.Contains(response.StatusCode) || response.IsSuccessStatusCode)
                {
                    return new HealthCheckResult()
                    {
                        Name = "restapi",
                        Type = "connection",
                        Status = HealthStatus.Healthy,
                        Message = string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.HealthCheck_MobiControl_Success,
                            Connection.BuildRequestUri("Token").ToString())
                    };
                }

                return new HealthCheckResult()
                {
                    Name = "restapi",
                    Type = "connection",
                    Status = HealthStatus.Unhealthy,
                    Message = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.HealthCheck_MobiControl_Error,
                        Connection.BuildRequestUri("Token").ToString(),
                        (int)response.StatusCode,
                        response.StatusCode
                    )
                };
            }
        }

        private HttpContent CreateHealthCheckContent()
        {
            // Dummy content to trigger a failed request via auth flow
            string authenticatingClientId = "DummyValueExampleOfClientId12345";
            string clientSecretHash = "DummyValueExampleOfSecret1234567";
            string userName = "exampleUsername";
            string password = "NotRealPass";

            // Goes through CreateContent, so the probe uses the same Basic header and form path as
            // RequestToken.
            return CreateContent(authenticatingClientId, clientSecretHash, userName, password);
        }

        private async Task<HealthCheckResult> HealthCheckWebConsole(Uri uri)
        {
            // Probes with a GET to "Empty" on the connection; the uri argument only appears in
            // messages. Here only 2xx counts as healthy, with no extra status list.
            using (var response = await Connection.HttpGetAsync("Empty"))
            {
                if (response.IsSuccessStatusCode)
                {
                    return new HealthCheckResult()
                    {
                        Name = "webconsole",
                        Type = "connection",
                        Status = HealthStatus.Healthy,
                        Message = string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.HealthCheck_MobiControl_WebConsole_Success,
                            uri)
                    };
                }

                return new HealthCheckResult()
                {
                    Name = "webconsole",
                    Type = "connection",
                    Status = HealthStatus.Unhealthy,
                    Message = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.HealthCheck_MobiControl_WebConsole_Error,
                        uri,
                        (int)response.StatusCode,
                        response.StatusCode
                    )
                };
            }
        }
    }
}
