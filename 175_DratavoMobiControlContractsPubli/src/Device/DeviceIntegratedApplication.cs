/*
 * One integrated application reported for a device, with a numeric Id, name, version and status.
 * DeviceAndroidPlus.IntegratedApplications holds these.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement")]
    public class DeviceIntegratedApplication
    {
        /// <summary>
        /// Plain int, so an omitted Id deserializes as 0.
        /// </summary>
        [DataMember]
        public int Id
        {
            get;
            set;
        }

        [DataMember]
        public string AppName
        {
            get;
            set;
        }

        [DataMember]
        public string Version
        {
            get;
            set;
        }

        [DataMember]
        public DeviceIntegratedApplicationStatus Status
        {
            get;
            set;
        }
    }
}
