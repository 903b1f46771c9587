using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represents a single device group targets
    /// </summary>
    public class TargetDeviceGroup
    {
        /// <summary>
        /// Represents the device group path
        /// </summary>
        [Required]
        public string DeviceGroupPath { get; set; }

        /// <summary>
        /// Determines if the device group is excluded from this profile
        /// </summary>
        public bool Excluded { get; set; }
    }
}
