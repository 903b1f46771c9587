using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// Model used to initiate a download to the device.
    /// </summary>
    [DataContract]
    public class CreateDownload
    {
        /// <summary>
        /// Gets or sets the AttachmentActivityId. Populate this property to indicate an ongoing remote control session.
        /// </summary>
        [DataMember(Name = "attachmentActivityId")]
        [Required]
        public int AttachmentActivityId { get; set; }

        /// <summary>
        /// Gets or sets the filename and the path to be stored to on the device.
        /// </summary>
        [DataMember(Name = "filename")]
        [Required]
        public string? Filename { get; set; }
    }
}
