namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    using Dratavo.DorriRo.Service.Contracts.Device;

    /// <summary>
    /// The unmanaged device provider.
    /// </summary>
    public interface IUnmanagedDeviceProvider
    {
        /// <summary>
        /// Create a new unmanaged device.
        /// </summary>
        /// <param name="unmanagedDeviceModel">Device details.</param>
        /// <returns>The new unmanaged device.</returns>
        UnmanagedDeviceModel CreateUnmanagedDevice(UnmanagedDeviceModel unmanagedDeviceModel);

        /// <summary>
        /// Get unmanaged device.
        /// </summary>
        /// <param name="unmanagedDeviceId">The unmanaged device id.</param>
        /// <returns>The unmanaged device.</returns>
        UnmanagedDeviceModel GetUnmanagedDevice(string unmanagedDeviceId);
    }
}
