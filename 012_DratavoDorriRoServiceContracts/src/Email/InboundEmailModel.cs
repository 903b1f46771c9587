using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Email
{
    /// <summary>
    /// A received e-mail
    /// </summary>
    [DataContract]
    public class InboundEmailModel
    {
        [DataMember(Name = "sender")]
        public EmailAddressModel? Sender { get; set; }

        [DataMember(Name = "recipients")]
        public IEnumerable<RecipientEmailAddressModel>? Recipients { get; set; }

        [DataMember(Name = "subject")]
        public string? Subject { get; set; }

        [DataMember(Name = "body")]
        public string? Body { get; set; }

        [DataMember(Name = "isHtml")]
        public bool IsHtml { get; set; }
    }
}
