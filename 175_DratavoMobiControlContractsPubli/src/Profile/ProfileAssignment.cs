namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represents a profile assignment
    /// </summary>
    public class ProfileAssignment
    {
        /// <summary>
        /// Represents the device group for assigning the profile
        /// </summary>
        public TargetDeviceGroup[] TargetDeviceGroups { get; set; }

        /// <summary>
        /// Represents the device for assigning the profile
        /// </summary>
        public TargetDevice[] TargetDevices { get; set; }

        /// <summary>
        /// Represents the Legacy filter for assigning the profile
        /// </summary>
        public LegacyFilter LegacyFilter { get; set; }

        /// <summary>
        /// Represents the advanced assignment options
        /// </summary>
        public ProfileAssignmentOptions AssignmentOptions { get; set; }
    }
}
