namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Represents a device's mode.
    /// </summary>
    public enum DeviceMode
    {
        /// <summary>
        /// Device's agent is active.
        /// </summary>
        Active = 0,

        /// <summary>
        /// Device's agent is disabled.
        /// </summary>
        Disabled = 1,

        /// <summary>
        /// Unenroll pending for the user approval.
        /// </summary>
        UnenrollPendingUser = 2,

        /// <summary>
        ///  Unenroll pending for the Administrator approval.
        /// </summary>
        UnenrollPendingAdmin = 3,

        /// <summary>
        /// User unenrolled the device.
        /// </summary>
        UnenrolledByUser = 4,

        /// <summary>
        /// Administrator unenrolled the device.
        /// </summary>
        UnenrolledByAdmin = 5
    }
}
