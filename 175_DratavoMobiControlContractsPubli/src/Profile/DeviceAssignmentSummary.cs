namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represent a summary of the device assignments of a profile
    /// </summary>
    public class DeviceAssignmentSummary
    {
        /// <summary>
        /// Represents the profile reference id
        /// </summary>
		public string ProfileReferenceId { get; set; }

        /// <summary>
        /// Represents the profile version number
        /// </summary>
		public int VersionNumber { get; set; }

        /// <summary>
        /// Represents the number of devices for each type of profile status
        /// </summary>
		public DeviceAssignmentStatusCount[] DeviceAssignmentStatusCounts { get; set; }
	}
}
