using System.ComponentModel;
using System.Runtime.Serialization;
using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Service.Contracts.Device;

namespace Dratavo.DorriRo.Service.Contracts.DeviceWatcher
{
    /// <summary>
    /// The device service's watcher: waits for a device to check in.
    /// </summary>
    [ServiceClient("device")]
    [RoutePrefix("watcher")]
    public interface IDeviceWatcherService : IBasicConnection
    {
        /// <summary>
        /// Waits (at most the timeout) for the device to check in after lastCheckinTime (UTC), on the given connections.
        /// </summary>
        [HttpPost]
        [Route("{deviceId}/watch")]
        Task<DeviceCheckinResult> WatchDevice(string deviceId, int? timeoutInMilliseconds, DateTime? lastCheckinTime, IEnumerable<string> connectionIds, string assumeRoleTokenId);
    }

    /// <summary>
    /// The device watcher's settings.
    /// </summary>
    [DataContract]
    public class DeviceWatcherConfiguration
    {
        /// <summary>The longest wait for a check-in, in milliseconds.</summary>
        [DefaultValue(60000)]
        [ConfigurationSetting("DeviceWatcher.MaximumCheckInTimeout")]
        [DataMember(Name = "maximumCheckInTimeout")]
        public int MaximumCheckInTimeout { get; set; } = 60000;
    }
}
