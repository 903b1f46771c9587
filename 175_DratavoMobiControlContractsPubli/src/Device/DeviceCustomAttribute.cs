/*
 * Name/value pair for one device custom attribute. DataType tags the kind of data held in the
 * string Value.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement")]
    public class DeviceCustomAttribute
    {
        [DataMember]
        public string Name
        {
            get; set;
        }

        [DataMember]
        public string Value
        {
            get; set; 
        }

        /// <summary>
        /// Value is always a string, and this is the only typed hint for it.
        /// </summary>
        [DataMember]
        public CustomAttributeDataType DataType
        {
            get; set;
        }
    }
}
