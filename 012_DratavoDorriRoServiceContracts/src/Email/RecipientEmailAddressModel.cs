using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Email
{
    /// <summary>
    /// A recipient of an e-mail
    /// </summary>
    [DataContract]
    public class RecipientEmailAddressModel : EmailAddressModel
    {
        /// <summary>
        /// Whether the recipient is in To, Cc or Bcc
        /// </summary>
        [DataMember(Name = "recipientType")]
        public RecipientType RecipientType { get; set; }
    }
}
