using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Extensions;
using Dratavo.DorriRo.Framework.RestApi.ModelBinders;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.SelfHost.Swagger;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device.RestApi.Models;
using Dratavo.DorriRo.Service.Device.RestApi.Properties;
using Dratavo.DorriRo.Service.Device.RestApi.Providers;

namespace Dratavo.DorriRo.Service.Device.RestApi.Controllers
{
    /// <summary>
    /// Provides customers a way to search, execute actions on, and start remote control to their managed devices.
    /// </summary>
    [LicenseAuthorize(LicenseStatus.AllModules)]
    [Authorize]
    [Route("")]
    public class DeviceController : BasicController
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(DeviceController));

        public DeviceController(IDeviceProvider deviceProvider, DeviceServiceConfig deviceServiceConfig,
            ICacheCleaner cacheCleaner, ISessionService sessionService,
            IConfigurationProvider configurationProvider, ILicenseProvider licenseProvider)
        {
            _log.TraceBegin();

            DeviceProvider = deviceProvider;
            DeviceServiceConfig = deviceServiceConfig;
            CacheCleaner = cacheCleaner;
            ConfigurationProvider = configurationProvider;
            SessionService = sessionService;
            LicenseProvider = licenseProvider;

            _log.TraceEnd();
        }

        /// <remarks>
        /// Property is used in the unit tests.
        /// </remarks>
        private IConfigurationProvider ConfigurationProvider { get; }

        /// <remarks>
        /// Property is used in the unit tests.
        /// </remarks>
        private ISessionService SessionService { get; set; }

        /// <remarks>
        /// Property is used in the unit tests.
        /// </remarks>
        public ICacheCleaner CacheCleaner { get; set; }

        /// <remarks>
        /// Property is used in the unit tests.
        /// </remarks>
        public DeviceServiceConfig DeviceServiceConfig { get; set; }

        /// <remarks>
        /// Property is used in the unit tests.
        /// </remarks>
        private IDeviceProvider DeviceProvider { get; set; }

        private ILicenseProvider LicenseProvider { get; set; }

        /// <summary>
        /// Allows the call to come in via the web app.
        /// </summary>
        [HttpGet]
        [IsSystemAdmin]
        [Route("reset")]
        [ExcludeFromCodeCoverage]
        public void Reset()
        {
            _log.TraceBegin();

            CacheCleaner.Clean();

            _log.TraceEnd();
        }

        /// <summary>
        /// Provides a list of devices for the end user.
        /// </summary>
        /// <param name="deviceIds">A list of device ID values to include.</param>
        /// <param name="mcConnectionId">A MobiControl connection (instance) ID to perform a desired request with.</param>
        /// <param name="mcDeviceIds">A list of MobiControl device ID values to include.</param>
        /// <param name="searchText">Optional text to search for in devices. Null is treated as a sentinel for "No search string".</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.</param>
        /// <param name="excludeIds">A list of connection ID/device result IDs to exclude.</param>
        /// <param name="order">Optional text to sort devices on.</param>
        /// <param name="skip">Optional number of records to skip.</param>
        /// <param name="take">Optional number of records that will be taken.</param>
        /// <param name="isForRc">Optional bool value to decide to check for RC permission.</param>
        /// <returns>A list of device result objects that provide information on devices.</returns>
        /// <remarks>
        /// Records are included in the results if <em>ALL</em> of the following cases are true for one or more fields:
        /// <list type="bullet">
        ///   <item>
        ///   <term>Starts with <c>searchText</c> in any or all of the following fields:
        ///     <list type="bullet">
        ///       <item><term>Device Result ID</term></item>
        ///       <item><term>MobiControl ID</term></item>
        ///       <item><term>Device Display Name</term></item>
        ///       <item><term>Device Network Name</term></item>
        ///       <item><term>Device Serial Number</term></item>
        ///       <item><term>Device Fleet Name</term></item>
        ///       <item><term>Device Operating System Version</term></item>
        ///       <item><term>Device Type</term></item>
        ///       <item><term>Last Known User</term></item>
        ///     </list>
        ///   </term>
        ///   </item>
        ///   <item><term>Connection ID in <c>connectionIds</c> or no <c>connectionIds</c> have been provided.</term></item>
        /// </list>
        ///
        /// <para>
        /// This endpoint also considers operation context (as provided via <see cref="XDeviceIdHeader"/> header).
        /// <list type="bullet">
        ///  <item>
        ///  <term><seealso cref="XDeviceIdHeader"/> header specifies the device context for which the action needs to be executed.</term>
        ///  </item>
        /// </list>
        /// </para>       
        /// </remarks>
        [HttpGet]
        [Route("")]
        [ExcludeFromCodeCoverage]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)] // XDeviceContextHeader
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<IEnumerable<DeviceModel>> GetDevicesAsync(
            IEnumerable<string> deviceIds = null,
            int? mcConnectionId = null,
            IEnumerable<string> mcDeviceIds = null,
            [ModelBinder(typeof(WhitespaceStringModelBinder))] string searchText = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> excludeIds = null,
            [ModelBinder(typeof(SortOrderModelBinder<McDeviceModel>))] SortOrderCollection<McDeviceModel> order = null,
            int? skip = null,
            int? take = null,
            bool isForRc = false)
        {
            string op_deviceContext = Context.GetXDeviceIdHeaderOrQueryValue();

            if (deviceIds != null)
            {
                // Update to use MC connection ID to allow lookup on MC search
                IEnumerable<DeviceModel> op_deviceResult;

                if (mcConnectionId is not null)
                {
                    op_deviceResult = await GetDevicesAsync((int)mcConnectionId, deviceIds, connectionIds, isForRc, op_deviceContext);
                }
                else
                {
                    op_deviceResult = await GetDevicesAsync(deviceIds, connectionIds, isForRc, op_deviceContext);
                }

                return op_deviceResult;
            }

            if (mcDeviceIds is not null && mcConnectionId is not null)
            {
                return await GetDevicesAsync(mcConnectionId.Value, mcDeviceIds, connectionIds, isForRc, op_deviceContext);
            }

            if (mcConnectionId is not null || order is not null || skip is not null || take is not null)
            {
                if (excludeIds is not null)
                {
                    throw new InvalidInputException(string.Format(Resources.GetDevicesInvalidParameters));
                }

                return await GetDevicesByNameAsync(searchText, mcConnectionId, connectionIds, order, skip, take);
            }

            if (searchText is not null)
            {
                return await GetDevicesByNameAsync(searchText, connectionIds, excludeIds);
            }

            throw new HttpResponseException(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Provides a list of devices for the end user.
        /// </summary>
        /// <param name="userName">User name to search on in devices.</param>
        /// <param name="mcConnectionId">The MobiControl connection ID to obtain the desired devices from.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.</param>
        /// <param name="order">Optional text to sort devices on.</param>
        /// <param name="skip">Optional number of records to skip.</param>
        /// <param name="take">Optional number of records that will be taken.</param>
        /// <returns>A list of device result objects that provide information on devices.</returns>
        /// <remarks>
        /// Records are included in the results if <em>ALL</em> of the following cases are true for one or more fields:
        /// <list type="bullet">
        ///   <item>
        ///   <term>Starts with <c>userName</c> in any or all of the following fields:
        ///     <list type="bullet">
        ///       <item><term>Device User Name</term></item>
        ///     </list>
        ///   </term>
        ///   </item>
        ///   <item><term>Exists in the specified <c>mcConnectionId</c>.</term></item>
        ///   <item><term>Connection ID in <c>connectionIds</c> or no <c>connectionIds</c> have been provided.</term></item>
        /// </list>
        /// </remarks>
        [HttpGet]
        [ExcludeFromCodeCoverage]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)] // XDeviceContextHeader
        [Route("userName")]
        public Task<IEnumerable<McDeviceModel>> GetDevicesByUserNameAsync(
            string userName = null,
            int? mcConnectionId = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds = null,
            [ModelBinder(typeof(SortOrderModelBinder<McDeviceModel>))] SortOrderCollection<McDeviceModel> order = null,
            int? skip = null,
            int? take = null)
        {
            if (userName is null)
            {
                return Task.FromResult<IEnumerable<McDeviceModel>>(System.Linq.Enumerable.Empty<McDeviceModel>());
            }
            bool isForRc = Request.Headers.Referrer.Segments.Contains("ssp/");
            return DeviceProvider.GetDevicesByUserNameAsync(
                    userName, mcConnectionId,
                    connectionIds, order,
                    skip, take, isForRc);
        }

        /// <summary>
        /// Provides a list of devices for the end user based on the device family.
        /// </summary>
        /// <param name="families">The list of family names to filter the device search results on.</param>
        /// <param name="mcConnectionId">The MobiControl connection ID to obtain the desired devices from.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.</param>
        /// <param name="order">Optional text to sort devices on.</param>
        /// <param name="skip">Optional number of records to skip.</param>
        /// <param name="take">Optional number of records that will be taken.</param>
        /// <returns>A list of device result objects that provide information on devices.</returns>
        [HttpGet]
        [Route("family")]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]
        [ApiExplorerSettings(IgnoreApi = true)]  // XDeviceContextHeader
        public Task<IEnumerable<DeviceModel>> GetDevicesByFamilyAsync(
            IEnumerable<string> families,
            int? mcConnectionId = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds = null,
            [ModelBinder(typeof(SortOrderModelBinder<McDeviceModel>))] SortOrderCollection<McDeviceModel> order = null,
            int? skip = null,
            int? take = null)
        {
            return DeviceProvider.GetDevicesByFamilyAsync(
                families,
                mcConnectionId,
                connectionIds, order,
                skip, take);
        }

        /// <summary>
        /// Provides a list of devices matching the device IDs provided.
        /// </summary>
        /// <param name="deviceIds">A list of device IDs to search for.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Device will only be results if in one of the specified connection instances.</param>
        /// <param name="bypassLicenseCheck">Allow for API key access to bypass licensing, allowing user requests to continue.</param>
        /// <param name="assumeRoleTokenId">Id of the Assume Role Session.</param>
        /// <returns>A list of device models matching the device IDs.</returns>
        public async Task<IEnumerable<DeviceModel>> GetDevicesAsync(
            IEnumerable<string> deviceIds,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds,
            bool bypassLicenseCheck = false, string assumeRoleTokenId = null)
        {
            _log.TraceBegin();

            IEnumerable<DeviceModel> op = await DeviceProvider.GetDevicesAsync(deviceIds, connectionIds, bypassLicenseCheck, assumeRoleTokenId);

            OverrideMobicontrolData(op);

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Provides a list of devices matching the IDs provided. Results are in the same order of the provided inputs.
        /// </summary>
        /// <param name="deviceIds">A list of device IDs to search for.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Device will only be results if in one of the specified connection instances.</param>
        /// <returns>A list of device models matching the input IDs.</returns>
        /// <remarks>
        /// This endpoint is intended to be used by web services to access devices by ID.  The list of output
        /// is guaranteed to be the same order as the device IDs provided, regardless of whether the device
        /// is in the list or not.  For devices that are not found, a blank device model is included for that
        /// location in the output, with just the device ID populated.
        /// </remarks>
        [HttpPost]
        [Route("info")]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)] // XDeviceContextHeader
        public async Task<IEnumerable<DeviceModel>> GetDevicesInfo([FromBody] Collection<string> deviceIds, [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds)
        {
            _log.TraceBegin();

            IEnumerable<DeviceModel> op = await DeviceProvider.GetDevicesInfoAsync(deviceIds, connectionIds);

            OverrideMobicontrolData(op);

            _log.TraceEnd();
            return op;
        }

        /// <summary>
        /// Provides device last known location.
        /// </summary>
        /// <param name="deviceId">A Dratavo Dorriro device Id.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Device will only be results if in one of the specified connection instances.</param>
        /// <returns>Device last known location object.</returns>
        [HttpGet]
        [Route("lastKnownLocation")]
        [ExcludeFromCodeCoverage]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]
        public async Task<McDeviceLastKnownLocation> GetDeviceLastKnownLocation(string deviceId,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds)
        {
            _log.TraceBegin();

            bool isForRc = Request.Headers.Referrer.Segments.Contains("ssp/");
            McDeviceLastKnownLocation op = await DeviceProvider.GetDeviceLastKnownLocationAsync(deviceId, connectionIds, isForRc);

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Provides a list of incompatibilities between the provided device IDs and the desired action. If a provided device ID doesn't exist or doesn't reside in any of the specified MobiControl instances, then
        /// it is reported back as 404 - Not Found along with its corresponding actionId.
        /// </summary>
        /// <param name="deviceIds">A list of device IDs to check for compatibility against the desired action.</param>
        /// <param name="desiredAction">Desired action to validate compatibility against.  Expected to be valid in DeviceActionTypes...case sensitive</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Device will only be results if in one of the specified connection instances.</param>
        /// <returns>A list of device models matching the input IDs and desired action.</returns>
        [HttpGet]
        [Route("compatibility")]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [ExcludeFromCodeCoverage]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<McDeviceActionCompatibilityReport> GetCompatibilityAsync(
            IEnumerable<string> deviceIds, string desiredAction,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds)
        {
            _log.TraceBegin();

            string op_deviceContext = Context.GetXDeviceIdHeaderOrQueryValue();

            McDeviceActionCompatibilityReport op = await DeviceProvider.GetCompatibilityAsync(deviceIds, desiredAction, connectionIds, op_deviceContext);

            _log.TraceEnd();
            return op;
        }

        /// <summary>
        /// Provides a list of incompatibilities between the provided device IDs and the desired action
        /// along with its action context. If a provided device ID doesn't exist or doesn't reside in any of the
        /// specified MobiControl instances, then it is reported back as 404 - Not Found along with its corresponding
        /// ActionId.
        /// </summary>
        /// <param name="actionInfo">DeviceKind Action information with Action context.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Device will return results if it is in one of the 
        /// specified connection instances.</param>
        /// <returns>A list of device models matching the input IDs and desired action.</returns>
        [HttpPost]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)] // XDeviceContextHeader
        [Route("compatibility/actionContext")]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [ExcludeFromCodeCoverage]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<McDeviceActionCompatibilityReport> CheckDeviceActionCompatibilityWithContext([FromBody] DeviceKindActionContextInfo actionInfo,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds)
        {
            _log.TraceBegin();

            if (actionInfo is null)
            {
                throw new ArgumentNullException(nameof(actionInfo));
            }

            string op_deviceContext = Context.GetXDeviceIdHeaderOrQueryValue();

            McDeviceActionCompatibilityReport op = await DeviceProvider.GetCompatibilityWithContextAsync(actionInfo, connectionIds, op_deviceContext);

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Provides a list of devices matching the name provided.
        /// </summary>
        /// <param name="searchText">Optional text to search for in devices. Null is treated as a sentinel for "No search string".</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.</param>
        /// <param name="excludeIds">A list of connection ID/device result IDs to exclude.</param>
        /// <returns>A list of device models matching the devices and connections provided.</returns>
        public async Task<IEnumerable<DeviceModel>> GetDevicesByNameAsync(
            string searchText,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds,
            IEnumerable<string> excludeIds = null)
        {
            _log.TraceBegin();

            IEnumerable<DeviceModel> op;

            try
            {
                op = await DeviceProvider.GetDevicesByNameAsync(searchText, excludeIds, DeviceServiceConfig.DeviceSearchResultsMax, connectionIds);

                // Save for default results for the GetDevicesByNameAsync
                UpdateDeviceSearchConfiguration(connectionIds);

                // Overrides the Mobicontrol device data
                OverrideMobicontrolData(op);

                _log.DebugFormat("{0} devices provided with name=\"{1}\"", op.Count(), searchText);
            }
            catch (UnauthorizedAccessException ex)
            {
                _log.Warn("Failed to obtain devices.  Returning 404 - Not Found", ex);
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Provides a list of devices matching the name provided.
        /// </summary>
        /// <param name="searchText">Optional text to search for in device. Null is treated as a sentinel for "No search string".</param>
        /// <param name="mcConnectionId">The MobiControl connection ID to obtain the desired devices from.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.</param>
        /// <param name="order">Optional text to sort devices on.</param>
        /// <param name="skip">Optional number of records to skip.</param>
        /// <param name="take">Optional number of records that will be taken.</param>
        /// <returns>A list of device models matching the device and connection provided.</returns>
        public async Task<IEnumerable<DeviceModel>> GetDevicesByNameAsync(
            string searchText,
            int? mcConnectionId,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds,
            SortOrderCollection<McDeviceModel> order = null,
            int? skip = null,
            int? take = null)
        {
            _log.TraceBegin();

            IEnumerable<DeviceModel> op;

            try
            {
                op = await DeviceProvider.GetDevicesByNameAsync(searchText, mcConnectionId, connectionIds, order, skip, take);

                // Save for default results for the GetDevicesByNameAsync
                UpdateDeviceSearchConfiguration(connectionIds);

                // Overrides the Mobicontrol device data
                OverrideMobicontrolData(op);

                _log.DebugFormat("{0} devices provided with name=\"{1}\"", op.Count(), searchText);
            }
            catch (UnauthorizedAccessException ex)
            {
                _log.Warn("Failed to obtain devices.  Returning 404 - Not Found", ex);
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Provides a list of scripts bound to the specified action type.
        /// </summary>
        /// <param name="scriptType">Script type to retrieve for device action.</param>
        /// <param name="connectionId">MobiControl connection instance the sendscripts exist on.</param>
        /// <returns>List of send scripts.</returns>
        [HttpGet]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Route("sendScripts")]
        [ExcludeFromCodeCoverage]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<IEnumerable<McSendScript>> GetActionScriptsAsync(string scriptType, string connectionId)
        {
            _log.TraceBegin();

            string op_deviceContext = Context.GetXDeviceIdHeaderOrQueryValue();

            bool op_IsForRC = Request.Headers.Referrer.Segments.Contains("rc/");

            // Note: Convert empty to null as this is what is checked for all the way down in provider to indicate "All connections"
            IEnumerable<McSendScript> op = await DeviceProvider.GetDeviceActionScriptsAsync(string.IsNullOrWhiteSpace(connectionId) ? null : connectionId,
                scriptType, op_IsForRC, op_deviceContext);

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Retrieves the specified SendScript.
        /// </summary>
        /// <param name="referenceId">Reference identifier of the send script to retrieve.</param>
        /// <param name="connectionId">MobiControl connection instance the sendscripts exist on.</param>
        /// <returns>SendScript if found, Not Found if does not exist.</returns>
        [HttpGet]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Route("deviceScripts/{referenceId}")]
        [ExcludeFromCodeCoverage]
        public async Task<McSendScript> GetDeviceScriptAsync(string referenceId, string connectionId)
        {
            _log.TraceBegin();

            if (string.IsNullOrWhiteSpace(referenceId))
            {
                throw new ArgumentNullException(nameof(referenceId));
            }

            bool op_IsForRC = Request.Headers.Referrer.Segments.Contains("rc/");

            // Note: Convert empty to null as this is what is checked for all the way down in provider to indicate "All connections"
            McSendScript op = await DeviceProvider.GetDeviceScriptAsync(referenceId, string.IsNullOrWhiteSpace(connectionId) ? null : connectionId, op_IsForRC);

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Replaces the MobiControl send script with the one provided.
        /// </summary>
        /// <param name="referenceId">Reference identifier of the send script to modify.</param>
        /// <param name="content">New content to replace the existing send script content.</param>
        /// <param name="connectionId">MobiControl connection instance the sendscripts exist on.</param>
        /// <returns>OK if no problems occur, Not Found if script not found.</returns>
        [HttpPut]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Route("deviceScripts/{referenceId}")]
        [ExcludeFromCodeCoverage]
        public async Task<HttpResponseMessage> UpdateDeviceScriptAsync(string referenceId, [FromBody] string content, string connectionId)
        {
            _log.TraceBegin();
            if (string.IsNullOrWhiteSpace(referenceId))
            {
                throw new ArgumentNullException(nameof(referenceId));
            }

            bool isForRC = Request.Headers.Referrer.Segments.Contains("rc/");

            // Note: Convert empty to null as this is what is checked for all the way down in provider to indicate "All connections"
            HttpResponseMessage response = await DeviceProvider.UpdateDeviceScriptAsync(referenceId, content, string.IsNullOrWhiteSpace(connectionId) ? null : connectionId, isForRC);

            _log.TraceEnd();

            return response;
        }

        /// <summary>
        /// Deletes the MobiControl send script that matches the reference identifier.
        /// </summary>
        /// <param name="referenceId">Reference identifier of the send script to delete.</param>
        /// <param name="connectionId">MobiControl connection instance the sendscripts exist on.</param>
        /// <returns>OK if no problems occur, Not Found if script not found.</returns>
        [HttpDelete]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Route("deviceScripts/{referenceId}")]
        [ExcludeFromCodeCoverage]
        public async Task<HttpResponseMessage> DeleteDeviceScriptAsync(string referenceId, string connectionId)
        {
            _log.TraceBegin();

            if (string.IsNullOrWhiteSpace(referenceId))
            {
                throw new ArgumentNullException(nameof(referenceId));
            }

            bool isForRC = Request.Headers.Referrer.Segments.Contains("rc/");

            // Note: Convert empty to null as this is what is checked for all the way down in provider to indicate "All connections"
            HttpResponseMessage response = await DeviceProvider.DeleteDeviceScriptAsync(referenceId, string.IsNullOrWhiteSpace(connectionId) ? null : connectionId, isForRC);

            _log.TraceEnd();

            return response;
        }

        /// <summary>
        /// Creates new send script in mc as per request.
        /// </summary>
        /// <param name="newScript">New script object which will be created in MC. </param>
        /// <param name="replaceExisting">A flag to determine the behavior whether to replace existing send script or not.</param>
        /// <param name="connectionId">MobiControl connection instance the send script will be created on.</param>
        /// <returns>Newly created mc Send Scrip Id.</returns>
        [HttpPost]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Route("deviceScripts")]
        [ExcludeFromCodeCoverage]
        public async Task<string> AddNewDeviceScriptAsync([FromBody] McNewScript newScript, [FromQuery] bool replaceExisting, string connectionId)
        {
            _log.TraceBegin();

            bool isForRC = Request.Headers.Referrer.Segments.Contains("rc/");

            // Note: Convert empty to null as this is what is checked for all the way down in provider to indicate "All connections"
            string response = await DeviceProvider.AddNewDeviceScriptAsync(newScript, replaceExisting, string.IsNullOrWhiteSpace(connectionId) ? null : connectionId, isForRC);

            _log.TraceEnd();

            return response;
        }

        /// <summary>
        /// Executes the desired action on the desired list of devices.
        /// </summary>
        /// <param name="action">Device action to be executed.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Actions will be resolved only if it resides in one of the specified connection instances.</param>
        /// <returns>No response on success and error if failure occurs.</returns>
        [HttpPost]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [Route("deviceAction")]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [ExcludeFromCodeCoverage]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task ExecuteDeviceActionAsync([FromBody] DeviceAction action, [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds)
        {
            _log.TraceBegin();

            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Determine if this is an RC or not
            bool isForRC = Request.Headers.Referrer.Segments.Contains("rc/");
            bool isForLostMode = Request.Headers.Referrer.Segments.Contains("ssp/");

            string op_deviceContext = Context.GetXDeviceIdHeaderOrQueryValue();

            await DeviceProvider.ExecuteDeviceActionAsync(action.DeviceId, action.ActionInfo, connectionIds, isForRC || isForLostMode, op_deviceContext);

            _log.TraceEnd();
        }

        /// <summary>
        /// Executes the desired batch of desired actions on the desired list of devices in Sequential manner.
        /// </summary>
        /// <param name="action">Device action to be executed.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Action will be resolved only if it resides in one of the specified connection instances.</param>
        /// <returns>No response on success and error if failure occurs.</returns>
        [HttpPost]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Route("deviceActionBatch")]
        [ExcludeFromCodeCoverage]
        public async Task ExecuteDeviceActionBatchAsync([FromBody] DeviceAction action, [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds)
        {
            _log.TraceBegin();

            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Remove duplicates for now as first time search fails for second time
            IEnumerable<string> deviceIds = action.DeviceId.Split(',').Distinct();
            foreach (string deviceId in deviceIds)
            {
                await DeviceProvider.ExecuteDeviceActionAsync(deviceId, action.ActionInfo, connectionIds);
            }

            _log.TraceEnd();
        }

        /// <summary>
        /// Check-in one or more devices.
        /// </summary>
        /// <param name="checkin">Data containing what devices are expected to be checked in, whether the rate limiting should be overridden, and whether to watch MC to verify if the check-in took effect.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search devices on.  Check-ins will apply to devices if they reside in one of the specified connection instances.</param>
        /// <returns>Results of checkin for reach device specified.</returns>
        [HttpPost]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [Route("checkinDevices")]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        [ExcludeFromCodeCoverage]
        public async Task<IEnumerable<DeviceCheckinResult>> CheckinDevices([FromBody] CheckinAction checkin, [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds)
        {
            _log.TraceBegin();

            if (checkin is null)
            {
                throw new ArgumentNullException(nameof(checkin));
            }

            List<DeviceCheckinResult> results = new List<DeviceCheckinResult>();
            
            // Remove duplicates for now
            IEnumerable<string> deviceIds = checkin.DeviceIds.Split(',').Distinct();

            foreach (string deviceId in deviceIds)
            {
                string op_deviceContext = Context.GetXDeviceIdHeaderOrQueryValue();

                DeviceCheckinResult result = await DeviceProvider.CheckInDevice(deviceId,
                    checkin.OverrideCheckinThrottle, connectionIds,
                    User.Identity, checkin.WatchForCheckin ?? false, checkin.TimeoutInMilliseconds, true, op_deviceContext);

                if (result is not null)
                {
                    results.Add(result);
                }
            }

            _log.TraceEnd();

            return results;
        }

        /// <summary>
        /// Start Remote Control to the specified device.
        /// </summary>
        /// <param name="mcDeviceId">MobiControl ID for device to launch RC to.  Expected to be in {541:20823} format.</param>
        /// <param name="mcConnectionId">MobiControl connection ID for device to launch RC to.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Actions will be resolved only if it resides in one of the specified connection instances.</param>
        /// <returns>The remote control model needed to start a Remote Control session.</returns>
        [HttpGet]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [Route("rc")]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [ExcludeFromCodeCoverage]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<RemoteControlModel> RemoteControlAsync(string mcDeviceId,
            int mcConnectionId, [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds)
        {
            _log.TraceBegin();

            RemoteControlModel op;

            try
            {
                string op_deviceContext = Context.GetXDeviceIdHeaderOrQueryValue();

                op = await DeviceProvider.GetRemoteControlDataAsync(mcDeviceId, mcConnectionId,
                    connectionIds,
                    Context.Request.Host.Host,
                    Context.Request.Host.Port,
                    op_deviceContext);
            }
            catch (InvalidOperationException ex)
            {
                _log.Warn("User does not have a Session ID for launching Remote Control", ex);
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }
            catch (UnauthorizedAccessException ex)
            {
                _log.WarnFormat("Failed to obtain remote control data for device {0}.  Returning 404 - Not Found", mcDeviceId);
                _log.Warn($@"Failed to get Remote Control start details - logging original exception", ex);
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Provides a list of devices matching the MobiControl device IDs provided.
        /// </summary>
        /// <param name="mcConnectionId">MobiControl connection ID for devices.</param>
        /// <param name="mcDeviceIds">MobiControl IDs for devices to search for.  Expected to be in {541:20823} format form.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Devices will only be results if it resides in one of the specified connection instances.</param>
        /// <param name="bypassLicenseCheck">Allow for API key access to bypass licensing, allowing user requests to continue.</param>
        /// <param name="assumeRoleTokenId">Id of the assumed role session.</param>
        /// <returns>A list of device models matching the device ID values provided in MobiControl syntax.</returns>
        public async Task<IEnumerable<DeviceModel>> GetDevicesAsync(
            int mcConnectionId,
            IEnumerable<string> mcDeviceIds,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds, bool bypassLicenseCheck, string assumeRoleTokenId = null)
        {
            _log.TraceBegin();

            if (mcDeviceIds == null)
            {
                throw new ArgumentNullException(nameof(mcDeviceIds));
            }

            IEnumerable<DeviceModel> op;

            try
            {
                op = await DeviceProvider.GetDevicesByMcDeviceIdsAsync(mcConnectionId,
                    mcDeviceIds, connectionIds, bypassLicenseCheck, assumeRoleTokenId);

                OverrideMobicontrolData(op);
            }
            catch (UnauthorizedAccessException ex)
            {
                _log.WarnFormat("Failed to obtain device(s) {0} by using MC info.  Returning 404 - Not Found", string.Join(",", mcDeviceIds));
                _log.Warn($@"Failed to obtain device(s) by using MC info - logging original exception", ex);
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Provides a device model for the end user.
        /// </summary>
        /// <param name="deviceId">Unique device identifier to search for.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Device will only be results if in one of the specified connection instances.</param>
        /// <param name="isForRc">Optional bool value to decide to check for RC permission.</param>
        /// <returns>A device model matching the device ID provided.</returns>
        [HttpGet]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [Route("{deviceId:regex(^((?!unmanaged).)*$)}")]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<ActionResult<DeviceModel>> GetDeviceAsync(string deviceId,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds, [FromQuery] bool isForRc = false)
        {
            _log.TraceBegin();

            string op_deviceContext = Context.GetXDeviceIdHeaderOrQueryValue();

            DeviceModel op;

            try
            {
                op = await DeviceProvider.GetDeviceAsync(deviceId, connectionIds, isForRc, op_deviceContext);

                OverrideMobicontrolData(op);
            }
            catch (LicenseExpiredException ex)
            {
                _log.WarnFormat("Failed to obtain device {0} due to an expired license. Returning 422 - Unprocessable Entity", deviceId);
                _log.Warn($@"License expired - logging original exception", ex);

                return Content(HttpStatusCode.UnprocessableEntity, new LicenseExpiredContract
                {
                    DeviceId = deviceId,
                    Details = ex.Message,
                    LicenseExpired = true
                });
            }
            catch (UnauthorizedAccessException ex)
            {
                _log.WarnFormat("Failed to obtain device {0}.  Returning 404 - Not Found", deviceId);
                _log.Warn($@"Failed to obtain device - logging original exception", ex);
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Start Remote Control to the specified device.
        /// </summary>
        /// <param name="deviceId">Device Id for remote contol session.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Actions will be resolved only if it resides in one of the specified connection instances.</param>
        /// <returns>The remote control model needed to start a Remote Control session.</returns>
        [HttpGet]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [Route("{deviceId:regex(^((?!unmanaged).)*$)}/rc")]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<RemoteControlModel> RemoteControlAsync(string deviceId,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds)
        {
            _log.TraceBegin();

            RemoteControlModel op;

            try
            {
                string op_deviceContext = Context.GetXDeviceIdHeaderOrQueryValue();

                op = await DeviceProvider.GetRemoteControlDataAsync(deviceId,
                    null, connectionIds,
                    Context.Request.Host.Host,
                    Context.Request.Host.Port,
                    op_deviceContext);
            }
            catch (InvalidOperationException ex)
            {
                _log.Warn("User does not have a Session ID for launching Remote Control", ex);
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }
            catch (UnauthorizedAccessException ex)
            {
                _log.WarnFormat("Failed to obtain remote control data for device {0}.  Returning 404 - Not Found", deviceId);
                _log.Warn($@"Failed to get Remote Control start details - logging original exception", ex);
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Start Remote Control permission to the specified device.
        /// </summary>
        /// <param name="deviceId">Device Id for remote contol session.</param>
        /// <param name="connectionIds">A list of connection (instance) IDs to search on.  Actions will be resolved only if it resides in one of the specified connection instances.</param>
        /// <returns>The remote control permissions model needed to start a Remote Control session.</returns>
        [HttpGet]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [Route("{deviceId:regex(^((?!unmanaged).)*$)}/permissions")]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<RemoteControlPermissionsModel> GetRemoteControlPermissionsAsync(string deviceId,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds)
        {
            _log.TraceBegin();

            long op_RcPermission = 0;

            try
            {
                string op_deviceContext = Context.GetXDeviceIdHeaderOrQueryValue();

                op_RcPermission = await DeviceProvider.GetRemoteControlPermissionsAsync(await SessionService.GetMobiControlSessionId(User.Identity), deviceId, connectionIds, op_deviceContext);
            }
            catch (ArgumentNullException ex)
            {
                _log.Warn("User did not provide Session ID or Device ID for obtaining RC permissions", ex);
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            RemoteControlPermissionsModel op = new()
            {
                DeviceId = deviceId,
                Permissions = op_RcPermission
            };

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Provides the search configuration values used to provide default results for the search endpoints.
        /// </summary>
        /// <returns>Configuration object containing the last MobiControl instance device results were pulled from.</returns>
        [HttpGet]
        [Route("config/search")]
        public Task<DeviceSearchConfiguration> GetSearchConfiguration()
        {
            _log.TraceBegin();

            DeviceSearchConfiguration op = ConfigurationProvider.ReadConfiguration<DeviceSearchConfiguration>();

            _log.TraceEnd();

            return Task.FromResult<DeviceSearchConfiguration>(op);
        }

        /// <summary>
        /// Gets the device groups from the configured MobiControl instances which the
        /// user has access to view.
        /// </summary>
        /// <param name="parentPath">Parent group full path to get subgroups for.</param>
        /// <param name="referenceId">Reference identifier for the specific group to retrieve.</param>
        /// <param name="mcConnectionId">Connection identifier for the MobiControl instance.</param>
        /// <param name="connectionIds">Connection identifiers to filter the results on.</param>
        /// <returns>The device groups from the configured MobiControl instance.</returns>
        [HttpGet]
        [Route("deviceGroups")]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]  // XDeviceContextHeader
        [ExcludeFromCodeCoverage]
        public Task<IEnumerable<DeviceGroupModel>> GetDeviceGroups(
            string parentPath = null, string referenceId = null,
            int? mcConnectionId = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> connectionIds = null)
        {
            _log.TraceBegin();

            Task<IEnumerable<DeviceGroupModel>> op = DeviceProvider.GetDeviceGroupsAsync(parentPath, referenceId,
                mcConnectionId, connectionIds, null);

            _log.TraceEnd();

            return op;
        }

        /// <summary>
        /// Redirects the request to the DorriRo UI, optionally executing an action on the device.
        /// </summary>
        /// <param name="deviceId">The device Id.</param>
        /// <param name="action">The action to be executed.</param>
        [HttpGet]
        [LicenseAuthorize(LicenseStatus.AllLicenses)]
        [Route("deviceActionRedirect")]
        public async Task<IActionResult> RedirectDeviceAction(
            [FromQuery(Name = "device_id"), Required, MinLength(1)] string deviceId,
            [FromQuery(Name = "action"), Required, MinLength(1)] string action)
        {
            string scheme = Context.Request.Scheme;
            string host = Context.Request.Host.Host;
            int? port = Context.Request.Host.Port;

            UriBuilder url = new UriBuilder(scheme, host, port.GetValueOrDefault(443));
            url.Path = "/sotixsight/i";
            
            if (await LicenseProvider.GetLicenseDetailsStatus() != LicenseStatus.AllModules)
            {
                return Redirect(url.ToString());
            }

            QueryBuilder queryBuilder = new QueryBuilder();
            queryBuilder.Add("externalAction", "true");

            switch (action)
            {
                case "rc":
                    url.Path = $"/sotixsight/rc/{deviceId}";
                    break;
                
                case "chat":
                    url.Path = $"/sotixsight/i/chat/{deviceId}";
                    queryBuilder.Add("startType", "text");
                    break;
                
                case "device":
                {
                    try
                    {
                        DeviceModel deviceModel = await DeviceProvider.GetDeviceAsync(deviceId, false);

                        return Redirect(deviceModel.DeviceDetailsUrl);
                    }
                    catch (Exception e)
                    {
                        url.Path = "/sotixsight/i";
                        queryBuilder.Add("error", e.Message);
                    }
                    break;
                }

                default:
                    throw new InvalidInputException(string.Format(Resources.GetDeviceActionInvalidParameter, nameof(action), action));
            }

            url.Query = queryBuilder.ToString();

            _log.DebugFormat($"Tried to {action} the device {deviceId} externally, redirect to endpoint {url}");
            
            return Redirect(url.ToString());
        }

        /// <summary>
        /// Determines whether or not the search configuration should be stored for when requests are made for the latest device search.
        /// </summary>
        /// <param name="connectionIds">Connection IDs to determine what related data should be stored.</param>
        /// <remarks>
        /// Service user requests are ignored and do not get saved.
        /// </remarks>
        private void UpdateDeviceSearchConfiguration(IEnumerable<string> connectionIds)
        {
            if (User.Identity is ClaimsIdentity identity)
            {
                bool isServiceUser = identity.HasClaim(c => c.Type == "Service");

                if (isServiceUser)
                {
                    return;
                }
            }

            string connectionId;

            if (connectionIds == null)
            {
                connectionId = DeviceSearchConfiguration.DefaultInstance;
            }
            else
            {
                connectionId = connectionIds.Count() == 1 ? connectionIds.Single() : "-1";
            }
            
            DeviceSearchConfiguration newConfig = new DeviceSearchConfiguration
            {
                RecentMcConnectionId = connectionId
            };

            ConfigurationProvider.UpdateConfiguration(newConfig);
        }

        /// <summary>
        /// Overrides certain MobiControl device properties, as they are not available from MobiControl or not showing correct data.
        /// </summary>
        /// <param name="devices">Devices to check.</param>
        private static void OverrideMobicontrolData(IEnumerable<DeviceModel> devices)
        {
            foreach (DeviceModel device in devices)
            {
                OverrideMobicontrolData(device);
            }
        }

        /// <summary>
        /// Overrides certain MobiControl device properties, as they are not available from MobiControl or not showing correct data.
        /// </summary>
        /// <param name="device">Device to check.</param>
        private static void OverrideMobicontrolData(DeviceModel device)
        {
            if (!IPAddress.TryParse(device?.HostName, out IPAddress ipAddress) ||
                ipAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                return;
            }

            byte[] ipBytes = ipAddress.GetAddressBytes();

            if (ipBytes[0] == 10 ||
                (ipBytes[0] == 192 && ipBytes[1] == 168) ||
                (ipBytes[0] == 172 && ipBytes[1] >= 16 && ipBytes[1] <= 31))
            {
                device.HostName = "Private";
            }
        }
    }
}
