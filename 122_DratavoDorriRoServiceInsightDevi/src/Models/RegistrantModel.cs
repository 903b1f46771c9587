using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    /// <summary>
    /// Registrant identity; Id is nullable so a missing "id" reads as null rather than 0.
    /// </summary>
    public class RegistrantModel
    {
        /// <summary>
        /// Gets or sets the Registrant Id.
        /// </summary>
        [JsonPropertyName("id")]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or sets the Registrant hostname.
        /// </summary>
        [JsonPropertyName("hostName")]
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the Registrant ip.
        /// </summary>
        [JsonPropertyName("ip")]
        public string Ip { get; set; }
    }
}
