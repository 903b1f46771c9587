using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models
{
    /// <summary>
    /// Represents the ServiceNow record information (such as sys_id and links).
    /// </summary>
    internal record ExternalRecordInfo
    {
        /// <summary>
        /// Gets the external sys id to be set on the record.
        /// </summary>
        [JsonProperty("value")]
        public required string ExternalSysId { get; init; }

        /// <summary>
        /// Gets the link to the external record.
        /// </summary>
        [JsonProperty("link")]
        public required string ExternalRecordLink { get; init; }
    }
}
