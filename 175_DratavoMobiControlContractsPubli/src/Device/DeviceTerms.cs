/*
 * Terms status for a device, including when it was set, its version and the rule involved. It is
 * nested in the Android Plus, iOS and Mac contracts.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement")]
    public class DeviceTerms
    {
        /// <summary>
        /// This int and StatusEnum are serialized separately, and nothing in this class keeps the
        /// two in step.
        /// </summary>
        [DataMember]
        public int Status
        {
            get;
            set;
        }

        [DataMember]
        public DateTime? StatusTime
        {
            get;
            set;
        }

        [DataMember]
        public string StatusVersion
        {
            get;
            set;
        }

        [DataMember]
        public int? RuleId
        {
            get;
            set;
        }

        [DataMember]
        public string RuleName
        {
            get;
            set;
        }

        [DataMember]        
        public DeviceTermsStatus StatusEnum
        {
            get;
            set;
        }
    }
}
