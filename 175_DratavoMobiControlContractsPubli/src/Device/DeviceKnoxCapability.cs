namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Device capability for KNOX container. Enumerates supported versions.
    /// </summary>
    public enum DeviceKnoxCapability
    {
        /// <summary>
        /// Device KNOX not supported.
        /// </summary>
        NotSupported = 0,

        /// <summary>
        /// Device KNOX is supported.
        /// </summary>
        Supported = 1
    }
}
