namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Dratavo.DorriRo.Service.Contracts.Device;
    using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;

    /// <summary>
    /// The device watcher provider.
    /// </summary>
    public interface IDeviceWatcherProvider
    {
        /// <summary>
        /// Watches the specified device for check in.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="lastCheckInDateTime">The last known check in time of the device. If null, check in service will determine it (UTC).</param>
        /// <param name="connectionIds">The connection identifiers to use.</param>
        /// <param name="timeoutInMilliseconds">The timeout to wait before returning. (default: from configuration)</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>If a check in occurred, the check in result or null.</returns>
        Task<DeviceCheckinResult> WatchDevice(string deviceId, DateTime? lastCheckInDateTime, IEnumerable<string> connectionIds, int? timeoutInMilliseconds, string assumeRoleTokenId);

        /// <summary>
        /// Gets the device watcher configuration.
        /// </summary>
        DeviceWatcherConfiguration DeviceWatcherConfiguration { get; }
    }
}
