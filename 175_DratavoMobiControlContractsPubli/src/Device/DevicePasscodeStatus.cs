using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// device password status.
    /// </summary>
    [DataContract(Namespace = "http://dratavo.net/schemas/mobicontrol/deviceinformationmanagement")]
    public enum DevicePasscodeStatus
    {
        /// <summary>
        /// Device's passcode status is unknown.
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        /// Device's passcode status is password present on the device.
        /// </summary>
        [EnumMember]
        Present = 1,

        /// <summary>
        /// Device's passcode status is device compliant with password.
        /// </summary>
        [EnumMember]
        CompliantWithProfiles = 2,

        /// <summary>
        /// Device password's encryption status.
        /// </summary>
        [EnumMember]
        DataProtectionEnabled = 3
    }
}
