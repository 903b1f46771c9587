/*
 * Data contract pairing one compliance check type with its result; the result is nullable and can
 * stay unset, while the enum type always holds a value.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://mdm.example/schemas/mobicontrol/deviceinformationmanagement")]
    public class ComplianceItem
    {
        [DataMember]
        public ComplianceItemType ComplianceType { get; set; }

        [DataMember]
        public bool? ComplianceValue { get; set; }
    }
}
