using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// Certificates for ICE servers.
    /// </summary>
    [DataContract]
    public class RemoteControlCertificateModel
    {
        /// <summary>
        /// Agent connection Id.
        /// </summary>
        [DataMember(Name = "mcId")]
        [Required]
        public int McId { get; set; }

        /// <summary>
        /// Certificate string.
        /// </summary>
        [DataMember(Name = "certificateData")]
        public string? CertificateData { get; set; }

        /// <summary>
        /// Key string.
        /// </summary>
        [DataMember(Name = "keyData")]
        public string? KeyData { get; set; }
    }
}
