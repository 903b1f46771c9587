#region using

using System.ComponentModel.DataAnnotations;

#endregion

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models
{
    /// <summary>
    /// APN proxy settings within a package request. Only enableApnProxy is required; the other
    /// fields are optional and nullable where their type allows.
    /// </summary>
    public class PcgApnProxyConfig
    {

        /// <summary>
        /// Enable the PC App APN Proxy Configuration.
        /// </summary>
        [Required]
        public bool enableApnProxy { get; set; }

        /// <summary>
        /// Apply the configuration from MC even when reporting using the MS App. 
        /// </summary>
        public bool? apnProxyUseMobiControlConfig { get; set; }
        /// <summary>
        ///  Select the proxy Type - manual, pac, auto
        /// </summary>
        public string apnProxyType { get; set; }
        /// <summary>
        /// List of host names and IP addresses for which the proxy is to be ignored.
        /// </summary>
        public string apnProxyExclusions { get; set; }
        /// <summary>
        /// Host name or IP address of the proxy server.
        /// </summary>
        public string apnProxyAddress { get; set; }
        /// <summary>
        /// APN Proxy Port Number
        /// </summary>
        public int? apnProxyPort { get; set; }
        /// <summary>
        /// Require Username and Password to connect to the proxy server.
        /// </summary>
        public bool enableApnProxyAuth { get; set; }
        /// <summary>
        /// Username to use when connecting to the APN proxy server.
        /// </summary>
        public string apnProxyAuthUsername { get; set; }
        /// <summary>
        /// Password to use when connecting to the APN proxy server.
        /// </summary>
        public string apnProxyAuthPassword { get; set; }
    }
}
