/*
 * Binds Wi-Fi proxy settings from a request. Only enableWifiProxy is marked Required, and the
 * nullable flag and port let a client leave them out as null rather than false or zero.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models
{
    public class PcgWifiProxyConfig
    {
        [Required]
        public bool enableWifiProxy { get; set; }
        public bool? wifiProxyUseMobiControlConfig { get; set; }
        public string wifiProxyType { get; set; }
        public string wifiProxyExclusions { get; set; }
        public string wifiProxyAddress { get; set; }
        public int? wifiProxyPort { get; set; }
        public bool enableWifiProxyAuth { get; set; }
        public string wifiProxyAuthUsername { get; set; }
        public string wifiProxyAuthPassword { get; set; }
    }
}
