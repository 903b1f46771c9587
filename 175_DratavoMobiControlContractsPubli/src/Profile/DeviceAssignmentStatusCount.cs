namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represents number of devices that are in each profile status
    /// </summary>
    public class DeviceAssignmentStatusCount
    {
        /// <summary>
        /// Represents the profile status
        /// </summary>
		public DeviceProfileStatus DeviceProfileStatus { get; set; }

        /// <summary>
        /// Represents the number of devices that are in the same profile status
        /// </summary>
		public int DeviceCount { get; set; }
	}
}
