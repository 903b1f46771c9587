#region using

using System.ComponentModel.DataAnnotations;

#endregion

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models
{
    /// <summary>
    /// Ethernet proxy settings, with the same shape as the APN form. Only enableEthernetProxy is
    /// required; the remaining fields are optional.
    /// </summary>
    public class PcgEthernetProxyConfig
    {

        /// <summary>
        /// Enable the PC App Ethernet Proxy Configuration.
        /// </summary>
        [Required]
        public bool enableEthernetProxy { get; set; }

        /// <summary>
        /// Apply the configuration from MC even when reporting using the MS App. 
        /// </summary>
        public bool? ethernetProxyUseMobiControlConfig { get; set; }
        /// <summary>
        ///  Select the proxy Type - manual, pac, auto
        /// </summary>
        public string ethernetProxyType { get; set; }
        /// <summary>
        /// List of host names and IP addresses for which the proxy is to be ignored.
        /// </summary>
        public string ethernetProxyExclusions { get; set; }
        /// <summary>
        /// Host name or IP address of the proxy server.
        /// </summary>
        public string ethernetProxyAddress { get; set; }
        /// <summary>
        /// Ethernet Proxy Port Number
        /// </summary>
        public int? ethernetProxyPort { get; set; }
        /// <summary>
        /// Require Username and Password to connect to the proxy server.
        /// </summary>
        public bool enableEthernetProxyAuth { get; set; }
        /// <summary>
        /// Username to use when connecting to the Ethernet proxy server.
        /// </summary>
        public string ethernetProxyAuthUsername { get; set; }
        /// <summary>
        /// Password to use when connecting to the Ethernet proxy server.
        /// </summary>
        public string ethernetProxyAuthPassword { get; set; }
    }
}
