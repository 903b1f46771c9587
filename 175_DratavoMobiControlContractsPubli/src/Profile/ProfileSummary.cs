using Dratavo.MobiControl.Enums;
using System;
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{ 
    /// <summary>
    /// Represents summary of a profile
    /// </summary>
    public class ProfileSummary
    {
        /// <summary>
        /// Represents internal Id
        /// </summary>
        [IgnoreDataMember]
        public int Id { get; set; }

        /// <summary>
        /// Represents unique GUID
        /// </summary>
        public string ReferenceId { get; set; }

        /// <summary>
        /// Represents profile name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Represents profile description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Represents device family
        /// </summary>
        public DeviceFamily DeviceFamily { get; set; }

        /// <summary>
        /// Represent device family qualification if device family is not enough
        /// </summary>
        public DeviceFamilyQualification DeviceFamilyQualification { get; set; }

        /// <summary>
        /// Represent the last modified date
        /// </summary>
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Represents the user that performed the last modification
        /// </summary>
        public string LastModifiedBy { get; set; }

        /// <summary>
        /// Determines if the installation is silent and has no user interaction
        /// </summary>
        public bool IsInstalledSilently { get; set; }

        /// <summary>
        /// Represents the current status of profile
        /// </summary>
        public ProfileVersionStatus Status { get; set; }

        /// <summary>
        /// Determines if the profile has a draft version
        /// </summary>
        public bool HasDraftVersion { get; set; }

        /// <summary>
        /// Represent the schedule of profile
        /// </summary>
        public ProfileSchedule Schedule { get; set; }

        /// <summary>
        /// Represents the number of payloads that belong to the active version
        /// </summary>
        public int ActiveVersionPayloadCount { get; set; }

        /// <summary>
        /// Represents the number of active version
        /// </summary>
        public int ActiveVersionNumber { get; set; }

        /// <summary>
        /// Represents the number of the draft version
        /// </summary>
        public int? DraftVersionNumber { get; set; }

        /// <summary>
        /// Represents the number of packages that belong to the active version
        /// </summary>
        public int ActiveVersionPackageCount { get; set; }

        /// <summary>
        /// Represents the date that the profile is being created at
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Represents the user that created the profile
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Represents the assignment date of the profile
        /// </summary>
        public DateTime? AssignedDate { get; set; }

        /// <summary>
        /// Represents the user that assigned the profile to the device(s)
        /// </summary>
        public string AssignedBy { get; set; }

        /// <summary>
        /// Determines if the profile has any errors when it was deployed on the device(s)
        /// </summary>
        public bool HasError { get; set; }
    }
}
