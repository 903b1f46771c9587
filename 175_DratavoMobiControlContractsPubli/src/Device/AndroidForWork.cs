/*
 * Data contract holding a device's work-profile state: whether the profile is disabled, its
 * provisioning stage and its management type, each nullable so it can stay unset.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://mdm.example/schemas/mobicontrol/deviceinformationmanagement")]
    public class AndroidForWork
    {
        [DataMember]
        public bool? AfwProfileDisabled { get; set; }

        [DataMember]
        public AfwProvisionStage? AfwProvisionStage { get; set; }

        [DataMember]
        public AfwManagementType? AfwManagementType { get; set; }
    }
}
