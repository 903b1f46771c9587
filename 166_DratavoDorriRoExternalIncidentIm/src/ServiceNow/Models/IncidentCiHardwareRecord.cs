using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models
{
    /// <summary>
    /// A record of a correlation CI hardware data.
    /// </summary>
    internal record IncidentCiHardwareRecord : ServiceNowCorrelatableRecord
    {
        /// <summary>
        /// The name of the correlation ci hardware.
        /// </summary>
        [JsonProperty("hardware_name")]
        public string? Name { get; init; }

        /// <summary>
        /// The ci hardware correlation id.
        /// </summary>
        [JsonProperty("hardware_correlation_id")]
        public new string? CorrelationId { get; init; }
    }
}
