using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Email
{
    /// <summary>
    /// An email address with its display name
    /// </summary>
    [DataContract]
    public class EmailAddressModel
    {
        /// <summary>
        /// The email address
        /// </summary>
        [DataMember(Name = "address")]
        public string? Address { get; set; }

        /// <summary>
        /// The display name. May be blank
        /// </summary>
        [DataMember(Name = "name")]
        public string? Name { get; set; }

        /// <summary>
        /// The user the address belongs to, when it is a user's
        /// </summary>
        [DataMember(Name = "userInfoPublicId")]
        public Guid? UserInfoPublicId { get; set; }
    }
}
