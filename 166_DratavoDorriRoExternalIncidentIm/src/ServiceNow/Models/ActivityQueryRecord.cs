using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models
{
    /// <summary>
    /// Represents a record queried from the ServiceNow activity table.
    /// </summary>
    internal record ActivityQueryRecord : ServiceNowCorrelatableRecord
    {
        /// <summary>
        /// Gets the sys id.
        /// </summary>
        [JsonProperty("act_sys_id")]
        public string? ActSysId { get; init; }

        /// <summary>
        /// Gets the details of the incident being referenced on the record.
        /// </summary>
        [JsonProperty("act_incident_reference")]
        public ExternalRecordInfo? IncidentDetails { get; init; }

        /// <summary>
        /// Gets the correlation id of the record.
        /// </summary>
        [JsonProperty("act_correlation_id")]
        public required string ActCorrelationId { get; init; }

        /// <summary>
        /// Gets the description to be set on the record.
        /// </summary>
        [JsonProperty("act_description")]
        public required string Description { get; init; }

        /// <summary>
        /// Gets the details of the user whom to be referenced on the record.
        /// </summary>
        [JsonProperty("act_user_reference")]
        public ExternalRecordInfo? UserDetails { get; init; }

        /// <summary>
        /// Gets the name to be set on the record.
        /// </summary>
        [JsonProperty("act_activity")]
        public string? Name { get; init; }

        /// <summary>
        /// Gets the active flag to be set on the record.
        /// </summary>
        [JsonProperty("act_active")]
        public string? Active { get; init; }

        /// <summary>
        /// Gets the activity time to be set on the record.
        /// </summary>
        [JsonProperty("act_activity_time")]
        public string? CreationDate { get; init; }

        /// <summary>
        /// Gets the attachment sys id to be set on the activity.
        /// </summary>
        [JsonProperty("att_sys_id")]
        public string? AttachmentSysId { get; init; }

        /// <summary>
        /// Gets the attachment file name to be set on the activity.
        /// </summary>
        [JsonProperty("att_file_name")]
        public string? AttachmentFileName { get; init; }

        /// <summary>
        /// Gets the attachment size (in bytes) to be set on the activity.
        /// </summary>
        [JsonProperty("att_size_bytes")]
        public string? AttachmentSize { get; init; }

        /// <summary>
        /// Gets the attachment type to be set on the activity.
        /// </summary>
        [JsonProperty("att_content_type")]
        public string? AttachmentType { get; init; }
    }
}
