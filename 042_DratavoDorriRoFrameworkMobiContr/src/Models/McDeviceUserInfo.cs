/*
 * Holds the user identity attached to a device as string-only data-contract members: name parts,
 * domain, UPN, contact details, three custom properties and an identifier. McDeviceModel nests it
 * as DeviceUserInfo; any member the payload omits is left null, so display code should not assume
 * a full name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McDeviceUserInfo
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string DomainName { get; set; }

        [DataMember]
        public string UPN { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string CustomProperty1 { get; set; }

        [DataMember]
        public string CustomProperty2 { get; set; }

        [DataMember]
        public string CustomProperty3 { get; set; }

        [DataMember]
        public string Identifier { get; set; }
    }
}
