namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Represents the enterprise license manager status reported by the device.
    /// </summary>
    public enum DeviceElmStatus
    {
        /// <summary>
        /// Not supported.
        /// </summary>
        NotSupported = 0,

        /// <summary>
        /// Supported.
        /// </summary>
        Supported = 1,

        /// <summary>
        /// Active.
        /// </summary>
        Active = 2
    }
}
