/*
 * User details attached to a device, from name parts and domain to contact fields and three custom
 * properties. UPN and Identifier carry the DataAnnotations Required attribute. It only takes
 * effect where a validator checks the attributes; serialization doesn't enforce it.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement")]
    public class DeviceUser
    {
        [DataMember]
        public string UserName
        {
            get;
            set;
        }

        [DataMember]
        public string FirstName
        {
            get;
            set;
        }

        [DataMember]
        public string MiddleName
        {
            get;
            set;
        }

        [DataMember]
        public string LastName
        {
            get;
            set;
        }

        [DataMember]
        public string DomainName
        {
            get;
            set;
        }

        /// <summary>
        /// When validated, Required rejects null and, by default, also an empty string. It doesn't
        /// set DataMember IsRequired.
        /// </summary>
        [DataMember]
        [Required]
        public string UPN
        {
            get;
            set;
        }

        [DataMember]
        public string PhoneNumber
        {
            get;
            set;
        }

        [DataMember]
        public string Email
        {
            get;
            set;
        }

        [DataMember]
        public string CustomProperty1
        {
            get;
            set;
        }

        [DataMember]
        public string CustomProperty2
        {
            get;
            set;
        }

        [DataMember]
        public string CustomProperty3
        {
            get;
            set;
        }

        /// <summary>
        /// Same validation rule as UPN; these two are the only members marked Required.
        /// </summary>
        [DataMember]
        [Required]
        public string Identifier
        {
            get;
            set;
        }
     }
}
