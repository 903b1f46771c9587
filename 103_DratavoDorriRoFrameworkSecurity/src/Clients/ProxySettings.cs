using System;
using System.Net;
using System.Text.Json;

namespace Dratavo.DorriRo.Framework.Security.Clients
{
    /// <summary>
    /// The global proxy setting, stored as JSON under the "global-proxy" system parameter; a default
    /// (disabled) instance means no proxy.
    /// </summary>
    public class ProxySettings
    {
        public bool IsEnabled { get; set; }

        public string ProxyAddress { get; set; }

        public int Port { get; set; }

        public bool IsAuthenticationRequired { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string[] BypassList { get; set; }

        public static ProxySettings FromJson(string json) => JsonSerializer.Deserialize<ProxySettings>(json);

        /// <summary>
        /// Returns null when the proxy is switched off.
        /// </summary>
        public IWebProxy ToProxy()
        {
            if (!IsEnabled)
                return null;

            return new WebProxy(ProxyAddress, Port)
            {
                BypassList = BypassList ?? Array.Empty<string>(),
                Credentials = IsAuthenticationRequired ? new NetworkCredential(UserName, Password) : null
            };
        }
    }
}
