/*
 * Data contract for an application user. It holds name, type, source, kind, SID and domain for
 * identity, plus an active flag and contact and display details.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McApplicationUserModel
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Source { get; set; }

        /// <summary>
        /// Nullable, so a payload without IsActive leaves it null instead of false.
        /// </summary>
        [DataMember]
        public bool? IsActive { get; set; }

        [DataMember]
        public string LdapConnectionName { get; set; }

        [DataMember]
        public string Sid { get; set; }

        /// <summary>
        /// Bound to the wire name DomainName. McApplicationUserNameComparer matches users on Name,
        /// Domain and Kind, ignoring case.
        /// </summary>
        [DataMember(Name = "DomainName")]
        public string Domain { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Kind { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }
    }
}
