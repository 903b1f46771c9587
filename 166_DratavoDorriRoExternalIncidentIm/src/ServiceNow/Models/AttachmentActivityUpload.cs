using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models
{
    /// <summary>
    /// Activity upload for attachment.
    /// </summary>
    internal record AttachmentActivityUpload
    {
        /// <summary>
        /// The activity external sys id.
        /// </summary>
        public required string SysId { get; init; }

        /// <summary>
        /// The activity reference id.
        /// </summary>
        public required Guid ReferenceId { get; init; }

        /// <summary>
        /// The file name of the attachment.
        /// </summary>
        public required string FileName { get; init; }

        /// <summary>
        /// The activity attachment file stream.
        /// </summary>
        public required Stream FileStream { get; init; }
    }
}
