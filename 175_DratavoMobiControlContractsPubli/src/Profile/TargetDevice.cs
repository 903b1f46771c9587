using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represents a single device target
    /// </summary>
    public class TargetDevice
    {
        /// <summary>
        /// Represents the device unique identifier
        /// </summary>
        [Required]
        public string DeviceId { get; set; }

        /// <summary>
        /// Represents the device is excluded from the this profile
        /// </summary>
        public bool Excluded { get; set; }
    }
}
