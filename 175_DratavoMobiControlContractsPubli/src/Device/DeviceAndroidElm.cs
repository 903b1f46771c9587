/*
 * Android device contract for the ELM kind: it extends DeviceAndroidPlus, sets Kind to
 * DeviceKind.AndroidElm in its constructor, and adds a nullable ELM status and an ELM license
 * object.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    using Dratavo.MobiControl.Enums;

    [DataContract(Namespace = "http://mdm.example/schemas/mobicontrol/deviceinformationmanagement/codegeneration/dataaccess/contracts")]
    public class DeviceAndroidElm : DeviceAndroidPlus
    {
        public DeviceAndroidElm()
        {
            Kind = DeviceKind.AndroidElm;
        }

        [DataMember]
        public DeviceElmStatus? ElmStatus { get; set; }

        [DataMember]
        public DeviceElmLicense DeviceElmLicense { get; set; }
    }
}
