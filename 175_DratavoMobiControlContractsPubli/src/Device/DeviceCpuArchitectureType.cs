using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// The available device CPU architecture types
    /// </summary>
    [DataContract(Namespace = "http://dratavo.net/schemas/mobicontrol/deviceinformationmanagement")]
    public enum DeviceCpuArchitectureType
    {
        /// <summary>
        /// The x86 architecture
        /// </summary>
        [EnumMember]
        ArchitectureX86 = 0,

        /// <summary>
        /// The ARM architecture
        /// </summary>
        [EnumMember]
        ArchitectureArm = 5,

        /// <summary>
        /// The Itanium architecture
        /// </summary>
        [EnumMember]
        ArchitectureIA64 = 6,

        /// <summary>
        /// The x64 architecture
        /// </summary>
        [EnumMember]
        ArchitectureX64 = 9,

        /// <summary>
        /// An unknown architecture
        /// </summary>
        [EnumMember]
        ArchitectureUnknown = 0xFFFF,
    }
}
