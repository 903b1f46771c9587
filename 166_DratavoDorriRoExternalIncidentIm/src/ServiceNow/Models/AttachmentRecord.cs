using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models
{
    /// <summary>
    /// Represents the attachment properties.
    /// </summary>
    internal record AttachmentRecord : ServiceNowTableRecord
    {
        /// <summary>
        /// Gets the file name to be set on the attachment.
        /// </summary>
        [JsonProperty("file_name")]
        public string? FileName { get; init; }

        /// <summary>
        /// Gets the table sys id to be set on the attachment.
        /// </summary>
        [JsonProperty("table_sys_id")]
        public string? TableSysId { get; init; }

        /// <summary>
        /// Gets the attachment content type to be set on the attachment.
        /// </summary>
        [JsonProperty("content_type")]
        public string? ContentType { get; init; }
    }
}
