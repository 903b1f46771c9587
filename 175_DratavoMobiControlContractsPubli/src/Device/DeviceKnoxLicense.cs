/*
 * Ties a device, by DeviceId, to a KnoxLicense object and a license status. DeviceAndroidKnox
 * carries this as its DeviceKnoxLicense member.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement")]
    public class DeviceKnoxLicense
    {
        /// <summary>
        /// Nested object; it is null when the payload omits it.
        /// </summary>
        [DataMember]
        public KnoxLicense KnoxLicense
        {
            get;
            set;
        }

        [DataMember]
        public string DeviceId
        {
            get;
            set;
        }

        [DataMember]
        public DeviceKnoxLicenseStatus Status
        {
            get;
            set;
        }
    }
}
