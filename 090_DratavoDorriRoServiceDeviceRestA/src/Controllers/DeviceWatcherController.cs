namespace Dratavo.DorriRo.Service.Device.RestApi.Controllers
{
    using System;
    using System.Threading.Tasks;
    using System.Web.Http;

    using log4net;

    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;

    using Dratavo.DorriRo.Framework.Configuration;
    using Dratavo.DorriRo.Framework.Core;
    using Dratavo.DorriRo.Framework.Messaging;
    using Dratavo.DorriRo.Framework.RestApi;
    using Dratavo.DorriRo.Framework.RestApi.Controllers;
    using Dratavo.DorriRo.Framework.RestApi.ModelBinders;
    using Dratavo.DorriRo.Framework.RestApi.Security;
    using Dratavo.DorriRo.Framework.Security;
    using Dratavo.DorriRo.Service.Contracts.Device;
    using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;
    using Dratavo.DorriRo.Service.Device.RestApi.Providers;

    /// <summary>
    /// The <see cref="DeviceWatcherController"/> handles HTTP requests related to device watching..
    /// </summary>
    [Route("watcher")]
    [LicenseAuthorize(LicenseStatus.Valid)]
    [Authorize]
    public class DeviceWatcherController : BasicController
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(DeviceWatcherController));
        private IDeviceWatcherProvider DeviceWatcherProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceWatcherController"/> class.
        /// </summary>
        /// <param name="deviceWatcherProvider">The device watcher provider to use.</param>
        public DeviceWatcherController(IDeviceWatcherProvider deviceWatcherProvider)
        {
            // The provider is stored as given; WatchDevice and GetConfig both dereference it
            // without a null check.
            DeviceWatcherProvider = deviceWatcherProvider;
        }

        /// <summary>
        /// Watches the specified device for check in.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <param name="timeoutInMilliseconds">The timeout to wait before returning. (default: value from configuration)</param>
        /// <param name="lastCheckinTime">The last known check in time of the device (UTC).</param>
        /// <returns>If a check in occurred, the check in result or null.</returns>
        [HttpPost]
        [Route("{deviceId}/watch")]
        public async Task<DeviceCheckinResult> WatchDevice(
            string deviceId,
            [FromUri] string assumeRoleTokenId,
            [FromUri]
            int? timeoutInMilliseconds = null,
            [FromUri]
            DateTime? lastCheckinTime = null,
            [FromUri][ModelBinder(typeof(CsvModelBinder))]
            System.Collections.Generic.IEnumerable<string> connectionIds = null)
        {
            log.TraceBegin();
            // A missing lastCheckinTime stays null so the provider works out the compare time
            // itself. A supplied value is converted to UTC first, because the provider expects
            // UTC. A value bound with Unspecified kind is treated as local time by ToUniversalTime
            // and shifted, so callers should send an explicit offset or a Z suffix. A null timeout
            // is passed through so the provider can apply its own default.
            var checkinResult = await DeviceWatcherProvider.WatchDevice(deviceId, lastCheckinTime?.ToUniversalTime(), connectionIds, timeoutInMilliseconds, assumeRoleTokenId);
            log.TraceEnd();
            return checkinResult;
        }

        /// <summary>
        /// Gets the device watcher configuration.
        /// </summary>
        /// <returns>The <see cref="DeviceWatcherConfiguration"/>.</returns>
        [HttpGet]
        [Route("config")]
        public Task<DeviceWatcherConfiguration> GetConfig()
        {
            log.TraceBegin();
            // The configuration is read synchronously and wrapped in a completed task, keeping the
            // action's signature asynchronous like the other endpoints.
            var result = DeviceWatcherProvider.DeviceWatcherConfiguration;
            log.TraceEnd();
            return Task.FromResult(result);
        }
    }
}
