/*
 * Data contract holding one custom data value as a name and value string pair, gathered in a
 * device's CustomData sequence.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://mdm.example/schemas/mobicontrol/deviceinformationmanagement")]
    public class CustomDataEntry
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
