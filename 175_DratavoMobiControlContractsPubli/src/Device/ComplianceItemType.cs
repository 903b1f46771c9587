using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Device compliance item type.
    /// </summary>
    [DataContract(Namespace = "http://dratavo.net/schemas/mobicontrol/deviceinformationmanagement")]
    public enum ComplianceItemType
    {
        /// <summary>
        /// No compliance item.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// The device is secured.
        /// </summary>
        [EnumMember]
        IsSecured = 1,

        /// <summary>
        /// The agent is a device administrator.
        /// </summary>
        [EnumMember]
        IsDeviceAdmin = 2,

        /// <summary>
        /// The device has not been wiped.
        /// </summary>
        [EnumMember]
        NotWiped = 3,

        /// <summary>
        /// The device is enabled.
        /// </summary>
        [EnumMember]
        IsEnabled = 4,

        /// <summary>
        /// The device is enrolled.
        /// </summary>
        [EnumMember]
        IsEnrolled = 5
    }
}
