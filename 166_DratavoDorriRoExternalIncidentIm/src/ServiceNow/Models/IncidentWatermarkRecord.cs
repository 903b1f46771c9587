using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models
{
    /// <summary>
    /// A record of the external incident watermark.
    /// </summary>
    internal record IncidentWatermarkRecord : ServiceNowTableRecord
    {
        /// <summary>
        /// The sys mod count of the incident.
        /// </summary>
        [JsonProperty("watermark")]
        public string? Watermark { get; init; }

        /// <summary>
        /// The incident details.
        /// </summary>
        [JsonProperty("task")]
        public ExternalRecordInfo? IncidentDetails { get; init; }
    }
}
