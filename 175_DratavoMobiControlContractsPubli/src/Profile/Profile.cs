using Dratavo.MobiControl.Contracts.PublicApi.Package;
using Dratavo.MobiControl.Enums;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represent a managed profile in console 
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// Represents the profile name
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Represents the profile description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Represents unique guid for this profile
        /// </summary>
        public string ReferenceId { get; set; }

        /// <summary>
        /// Represents the device family type for this profile
        /// </summary>
        [Required]
        public DeviceFamily DeviceFamily { get; set; }

        /// <summary>
        /// Represents the device family qualification for profiles device family to be more specific
        /// </summary>
        public DeviceFamilyQualification DeviceFamilyQualification { get; set; }

        /// <summary>
        /// Represents the packages that belong to this profile
        /// </summary>
        public PackageInfo[] Packages { get; set; }
    }
}
