using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    /// <summary>
    /// Connection settings for the VA; all public addresses share one string field.
    /// </summary>
    public class VideoAgentConnectionConfig
    {
        /// <summary>
        /// Gets or sets DNS name, along with IP endpoints of the VA
        /// </summary>
        [JsonPropertyName("publicAddresses")]
        public string PublicAddresses { get; set; }
    }
}
