namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Device application status.
    /// </summary>
    public enum DeviceIntegratedApplicationStatus : short
    {
        /// <summary>
        /// No such app is configured.
        /// </summary>
        NotConfigured = 0,

        /// <summary>
        /// App is configured.
        /// </summary>
        Configured = 1,

        /// <summary>
        ///  Account restrictions can lock in the device.
        /// </summary>
        Blocked = 2,
    }
}
