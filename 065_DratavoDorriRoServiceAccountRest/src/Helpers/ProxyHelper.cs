/*
 * Applies proxy settings process-wide and tests proxy settings by sending a GET request through
 * them. ConfigureGlobalProxy sets both WebRequest.DefaultWebProxy and HttpClient.DefaultProxy, so
 * code using either API uses the same proxy. ValidateProxySetting builds its own WebProxy from the
 * address, an optional port and optional credentials, and returns true only for a success status
 * code. It returns false without sending anything when the JSON is null or the proxy is disabled.
 */
using System;
using System.Net;
using System.Net.Http;
using log4net;
using Dratavo.DorriRo.Framework.Security.Clients;

namespace Dratavo.DorriRo.Service.Account.RestApi.Helpers
{
    public sealed class ProxyHelper
    {
        private const string c_dratavo_url = "https://proxy-check.example/?time=";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ProxyHelper));

        public static void ConfigureGlobalProxy(ProxySettings proxySettings)
        {
            var webproxy = proxySettings?.ToProxy();
            WebRequest.DefaultWebProxy = webproxy;
            HttpClient.DefaultProxy = webproxy;
        }

        /// <summary>
        /// Null JSON leaves the current global proxy unchanged.
        /// </summary>
        public static void SetupGlobalProxy(string jsonProxySettings)
        {
            if (jsonProxySettings != null)
            {
                var proxySettings = ProxySettings.FromJson(jsonProxySettings);
                ConfigureGlobalProxy(proxySettings);
            }
        }

        public static bool ValidateProxySetting(string jsonProxySettings)
        {
            var proxySettings = ProxySettings.FromJson(jsonProxySettings);
            // Appending the current tick count makes each test request a different URL.
            var target_url = c_dratavo_url + DateTime.Now.Ticks.ToString();
            var result = false;
            if (jsonProxySettings != null && proxySettings.IsEnabled)
            {
                Logger.Debug($"Send Request to {target_url} via proxy service {proxySettings.ProxyAddress}:{proxySettings.Port}");
                try
                {
                    var proxyUrl = proxySettings.ProxyAddress;
                    NetworkCredential networkCredential = null;
                    // The port is appended only when positive; otherwise the address is used as
                    // given.
                    if (proxySettings.Port > 0)
                    {
                        proxyUrl = proxyUrl + ":" + proxySettings.Port.ToString();
                    }

                    if (proxySettings.IsAuthenticationRequired)
                    {
                        networkCredential = new NetworkCredential()
                        {
                            UserName = proxySettings.UserName,
                            Password = proxySettings.Password,
                        };
                    }

                    // Local addresses also go through the proxy, and only the configured
                    // credentials are used, never the process's default ones.
                    var proxy = new WebProxy(proxyUrl)
                    {
                        BypassProxyOnLocal = false,
                        Credentials = networkCredential,
                        UseDefaultCredentials = false
                    };
                    using (var httpHandler = new HttpClientHandler { Proxy = proxy })
                    using (var httpClient = new HttpClient(handler: httpHandler, disposeHandler: true))
                    {
                        httpClient.Timeout = TimeSpan.FromSeconds(30);
                        // Blocks for at most the 30-second timeout set above.
                        var response = httpClient.GetAsync(target_url).ConfigureAwait(false).GetAwaiter().GetResult();
                        Logger.Debug($"Status code: {response.StatusCode}, Reason: {response.ReasonPhrase}");
                        // A non-success status yields false rather than an exception.
                        result = response.IsSuccessStatusCode;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Test proxy service connection: request failed.", ex);
                    // Failures are rethrown, so callers see an unreachable proxy as an exception,
                    // not as false.
                    throw;
                }

                Logger.Debug($"Test proxy service connection: Success.");
            }

            return result;
        }
    }
}
