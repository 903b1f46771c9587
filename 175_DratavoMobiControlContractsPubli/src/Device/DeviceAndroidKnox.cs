/*
 * Android Knox device contract: a DeviceAndroidElm subtype that sets Kind to AndroidKnox and adds
 * Knox and Knox license members.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement/codegeneration/dataaccess/contracts")]
    public class DeviceAndroidKnox : DeviceAndroidElm
    {
        public DeviceAndroidKnox()
        {
            // This runs after the base constructors, so this value replaces any Kind they set.
            Kind = MobiControl.Enums.DeviceKind.AndroidKnox;
        }

        [DataMember]
        public Knox Knox
        {
            get;
            set;
        }

        [DataMember]
        public DeviceKnoxLicense DeviceKnoxLicense
        {
            get;
            set;
        }
    }
}
