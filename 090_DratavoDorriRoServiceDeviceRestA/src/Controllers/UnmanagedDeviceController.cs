/*
 * Serves HTTP endpoints that create and fetch unmanaged devices, handing the work to the injected
 * IUnmanagedDeviceProvider. Creation first checks the name for null and forbidden characters, then
 * calls the provider and turns its InvalidInputException into a 422 response. Lookup checks the id
 * only for null. Both endpoints run synchronously and wrap their results in completed tasks.
 */
namespace Dratavo.DorriRo.Service.Device.RestApi.Controllers
{
    using System;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using log4net;

    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;

    using Dratavo.DorriRo.Framework.Client.Connection;
    using Dratavo.DorriRo.Framework.Core;
    using Dratavo.DorriRo.Framework.RestApi;
    using Dratavo.DorriRo.Framework.RestApi.Controllers;
    using Dratavo.DorriRo.Framework.RestApi.Security;
    using Dratavo.DorriRo.Framework.Security;
    using Dratavo.DorriRo.Service.Contracts.Device;
    using Dratavo.DorriRo.Service.Device.RestApi.Providers;

    /// <summary>
    /// The <see cref="UnmanagedDeviceController"/> handles HTTP requests related to unmanaged device.
    /// </summary>
    [Route("unmanaged")]
    [LicenseAuthorize(LicenseStatus.Persistence)]
    [Authorize]
    public class UnmanagedDeviceController : BasicController, IUnmanagedDeviceService
    {
        /// <summary>
        /// One logger shared by every instance of the controller.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UnmanagedDeviceController));

        /// <summary>
        ///     Regex of unmanaged device name forbidden characters
        /// </summary>
        private readonly Regex unmanagedDeviceNameForbiddenCharactersRegex = new Regex(
            @"[<>:""/\\|?*;&#]",
            RegexOptions.Compiled,
            TimeSpan.FromSeconds(2));

        /// <summary>
        /// Initializes a new instance of the <see cref="UnmanagedDeviceController"/> class.
        /// </summary>
        /// <param name="unmanagedDeviceProvider">The device provider to use.</param>
        public UnmanagedDeviceController(IUnmanagedDeviceProvider unmanagedDeviceProvider)
        {
            UnmanagedDeviceProvider = unmanagedDeviceProvider;
        }

        private IUnmanagedDeviceProvider UnmanagedDeviceProvider { get; set; }

        /// <summary>
        /// Create a new unmanaged device.
        /// </summary>
        /// <param name="unmanagedDeviceName">Device name.</param>
        /// <returns>The device body.</returns>
        [HttpPost]
        [Route("")]
        public Task<ActionResult<UnmanagedDeviceModel>> CreateUnmanagedDevice(string unmanagedDeviceName)
        {
            log.TraceBegin();

            if (unmanagedDeviceName == null)
            {
                // A null name throws instead of returning 400, while an empty string passes both
                // checks and reaches the provider.
                throw new ArgumentNullException(nameof(unmanagedDeviceName));
            }

            // The regex matches a name containing any of < > : " / \ | ? * ; & #. For example,
            // "Lab#1" gets a 400 response and "Lab 1" passes. Because of its two-second timeout, a
            // match that runs too long throws instead of returning.
            if (this.unmanagedDeviceNameForbiddenCharactersRegex.IsMatch(unmanagedDeviceName))
            {
                // The message names the parameter rather than its value.
                log.Error("CreateUnmanagedDevice failed: invalid characters in input: unmanagedDeviceName");
                return Task.FromResult<ActionResult<UnmanagedDeviceModel>>(BadRequest());
            }

            UnmanagedDeviceModel result;
            try
            {
                // Only DeviceName is set here, so the DeviceId logged below comes from the model
                // the provider returns.
                result = this.UnmanagedDeviceProvider.CreateUnmanagedDevice(new UnmanagedDeviceModel { DeviceName = unmanagedDeviceName });
            }
            catch (InvalidInputException err)
            {
                // Only InvalidInputException becomes a 422 response, with its message as a
                // plain-text body; any other exception from the provider propagates unchanged.
                throw new System.Web.Http.HttpResponseException(new System.Net.Http.HttpResponseMessage
                {
                    StatusCode = System.Net.HttpStatusCode.UnprocessableEntity,
                    Content = new System.Net.Http.StringContent(err.Message)
                });
            }

            log.DebugFormat("Device created with Id={0}", result.DeviceId);

            log.TraceEnd();
            return Task.FromResult<ActionResult<UnmanagedDeviceModel>>(result);
        }

        /// <summary>
        /// Get unmanaged device details.
        /// </summary>
        /// <param name="unmanagedDeviceId">The device id.</param>
        /// <returns>The unmanaged device body.</returns>
        [HttpGet]
        [Route("{unmanagedDeviceId}")]
        public Task<UnmanagedDeviceModel> GetUnmanagedDevice(string unmanagedDeviceId)
        {
            log.TraceBegin();

            if (unmanagedDeviceId == null)
            {
                throw new ArgumentNullException(nameof(unmanagedDeviceId));
            }

            // The provider is called synchronously, and whatever it returns is wrapped as is in a
            // completed task.
            var result = this.UnmanagedDeviceProvider.GetUnmanagedDevice(unmanagedDeviceId);

            log.TraceEnd();
            return Task.FromResult(result);
        }
    }
}
