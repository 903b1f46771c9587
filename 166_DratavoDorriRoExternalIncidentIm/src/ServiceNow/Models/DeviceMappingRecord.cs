using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models
{
    /// <summary>
    /// A record of the Device Mapping in ServiceNow.
    /// </summary>
    internal record DeviceMappingRecord : ServiceNowCorrelatableRecord
    {
        /// <summary>
        /// Whether the device is active.
        /// </summary>
        [JsonProperty("active")]
        public bool? IsActive { get; init; }

        /// <summary>
        /// The reference to the device (external sys_id).
        /// </summary>
        [JsonProperty("device_reference")]
        public string? DeviceReference { get; init; }

        /// <summary>
        /// The reference to the incident (external sys_id).
        /// </summary>
        [JsonProperty("incident_reference")]
        public string? IncidentReference { get; init; }

        /// <summary>
        /// The reference to the session (external sys_id).
        /// </summary>
        [JsonProperty("session_reference")]
        public string? SessionReference { get; init; }
    }
}
