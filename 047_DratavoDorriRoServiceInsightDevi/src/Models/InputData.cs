#region using

using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using System.ComponentModel.DataAnnotations;

#endregion

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models
{
    /// <summary>
    /// Contains information about data sent because the device is not working.
    /// </summary>
    public class InputData
    {
        /// <summary>
        /// Agent configuration values for package generation. The lower-case property names are
        /// kept as they stand because they match the request payload's field names.
        /// </summary>
        public string version { get; set; }

        [Required]
        public string publicAddresses { get; set; }

        /// <summary>
        /// Required on a non-nullable int does not detect an omitted value; a missing field binds
        /// as 0 and passes validation.
        /// </summary>
        [Required]
        public int retryInterval { get; set; }

        [Required]
        public int backoffRetryInterval { get; set; }

        [Required]
        public int pulseTimeout { get; set; }

        [Required]
        public int responseTimeout { get; set; }

        /// <summary>
        /// Wrap config will fetch based on  agent version sent 
        /// Also needed as per V1 but not required in V2.
        /// </summary>
        public uint? WrapVersion { get; set; }

        /// <summary>
        /// Proxy config platform 
        /// Nullable as it is not needed as per V1 but is supported in V2.
        /// </summary>
        public string proxyConfigPlatform { get; set; }

        /// <summary>
        /// Apn Proxy configuration
        /// </summary>
        public PcgApnProxyConfig apnProxyConfig { get; set; }

        /// <summary>
        /// Wi-Fi Proxy configuration
        /// </summary>
        public PcgWifiProxyConfig wifiProxyConfig { get; set; }

        /// <summary>
        /// Ethernet Proxy configuration
        /// </summary>
        public PcgEthernetProxyConfig ethernetProxyConfig { get; set; }
    }
}
