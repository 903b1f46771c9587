/*
 * Links a device, by its string DeviceId, to an ELM license status. It uses the nested-type
 * namespace rather than the device namespace.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement")]
    public class DeviceElmLicense
    {
        [DataMember]
        public string DeviceId
        {
            get;
            set;
        }

        [DataMember]
        public DeviceElmLicenseStatus Status
        {
            get;
            set;
        }
    }
}
