using System;
using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models
{
    /// <summary>
    /// Represents the session incident properties.
    /// </summary>
    internal record SessionRecord : ServiceNowTableRecord
    {
        /// <summary>
        /// Gets the dorriro session id to be set on the session.
        /// </summary>
        [JsonProperty("dorriro_session_id", Required = Required.Always)]
        public required string DorriRoSessionId { get; init; }

        /// <summary>
        /// Gets the incident name to be set on the session.
        /// </summary>
        [JsonProperty("incident_number", Required = Required.Always)]
        public required string IncidentName { get; init; }

        /// <summary>
        /// Gets the details of the incident being referenced on the session.
        /// </summary>
        [JsonProperty("incident", Required = Required.Always)]
        public required ExternalRecordInfo IncidentDetails { get; init; }

        /// <summary>
        /// Gets the details of the user whom to be referenced on the session.
        /// </summary>
        [JsonProperty("user_name", Required = Required.Always)]
        public required ExternalRecordInfo UserDetails { get; init; }

        /// <summary>
        /// Gets the user's access level on the incident.
        /// </summary>
        [JsonProperty("user_access_level")]
        public required int UserAccessLevel { get; init; }

        /// <summary>
        /// Gets the action information on the session.
        /// </summary>
        [JsonProperty("action")]
        public string? Action { get; init; }

        /// <summary>
        /// Gets the action parameter on the session.
        /// </summary>
        [JsonProperty("action_parameter")]
        public string? ActionParameter { get; init; }

        /// <summary>
        /// Gets the session activity time to be set on the record.
        /// </summary>
        [JsonProperty("request_time")]
        public DateTime RequestTime { get; init; }
    }
}
