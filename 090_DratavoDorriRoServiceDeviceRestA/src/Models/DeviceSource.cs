namespace Dratavo.DorriRo.Service.Device.RestApi.Models
{
    /// <summary>
    /// The values are distinct powers of two, so they can be combined as bit flags. Changing a
    /// value breaks that property and any stored or transmitted numbers.
    /// </summary>
    internal enum DeviceSource
    {
        /// <summary>
        /// Corresponds to: <see cref="Dratavo.DorriRo.Service.Contracts.Device.DeviceLocation.Unmanaged"/>
        /// </summary>
        UnmanagedDevice = 1,

        /// <summary>
        /// Corresponds to: <see cref="Dratavo.DorriRo.Service.Contracts.Device.DeviceLocation.InternalMobiControl"/>
        /// </summary>
        MobiControl = 2,

        /// <summary>
        /// Corresponds to: <see cref="Dratavo.DorriRo.Service.Contracts.Device.DeviceLocation.ExternalMobiControl"/>
        /// </summary>
        ExternalMobiControl = 4,

        AndroidIntegratedBrowser = 8,
    }
}
