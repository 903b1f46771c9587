using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Email
{
    /// <summary>
    /// An e-mail to send
    /// </summary>
    [DataContract]
    public class OutboundEmailModel
    {
        [DataMember(Name = "recipients")]
        public IEnumerable<RecipientEmailAddressModel> Recipients { get; set; } = new List<RecipientEmailAddressModel>();

        [DataMember(Name = "subject")]
        public string? Subject { get; set; }

        /// <summary>
        /// The body: HTML, or a Quill delta (JSON) that is turned into HTML
        /// </summary>
        [DataMember(Name = "body")]
        public string? Body { get; set; }

        /// <summary>
        /// Whether the body already holds the reply delimiter, so no reply notice is added
        /// </summary>
        [DataMember(Name = "hasReplyDelimiter")]
        public bool HasReplyDelimiter { get; set; }

        /// <summary>
        /// Names of the files attached to every e-mail of this kind
        /// </summary>
        [DataMember(Name = "staticAttachments")]
        public IEnumerable<string> StaticAttachments { get; set; } = new List<string>();
    }
}
