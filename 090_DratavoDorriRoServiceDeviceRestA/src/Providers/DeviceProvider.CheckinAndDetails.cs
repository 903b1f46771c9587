/*
 * Checks devices in through MobiControl, reads device details and installed applications, and
 * loads device groups with retries. CheckinAsync loads the stored device, applies a time throttle,
 * and picks either the default MobiControl client or a connection-specific one whose token must be
 * among the supplied connection tokens. It then sends a CheckIn device action and, when watching,
 * awaits the watcher before stamping LastCheckIn in the database. GetDeviceAsync asks MobiControl
 * for a device and upserts it, falling back to the stored record marked inactive on a 403 or 500.
 * GetInstalledApplicationsAsync sets HasDorriroAgent by matching the platform's agent name against
 * the installed applications.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Polly;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Account.RestApi;
using Dratavo.DorriRo.Service.Contracts;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device.Database;
using Dratavo.DorriRo.Service.Device.Database.Interface;
using Dratavo.DorriRo.Service.Device.RestApi.Models;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    /// <inheritDoc cref="IDeviceProvider" />
    public partial class DeviceProvider : IDeviceProvider
    {
        /// <inheritDoc cref="IDeviceProvider.CheckinAsync" />
        public async Task<DeviceCheckinResult> CheckinAsync(
            IEnumerable<string> connectionIds,
            string assumeRoleTokenId,
            string deviceId,
            bool overrideCheckinThrottle,
            IIdentity identity,
            bool watchForCheckin,
            int? timoutInMillisecons,
            bool bypassLicenseCheck)
        {
            Logger.TraceBegin();

            Task<DeviceCheckinResult> deviceCheckingResult = null;
            // Captured before the connection lookup and the device action, and handed to
            // WatchDevice as the starting time for the watch.
            var currentTimeSpan = DateTime.UtcNow;

            // Get all connections info from id
            var mcConnections = await GetExternalMcTokensAsync(connectionIds, false, assumeRoleTokenId);

            Logger.InfoFormat("mcDeviceId has {0}", deviceId.IsSADeviceId() ? "prefix" : "no prefix");
            var device = await DeviceDataProvider.GetAsync(deviceId);
            // A null return means no check-in was sent; not-found and throttled calls can only be
            // told apart by the log.
            if (device == null)
            {
                Logger.WarnFormat("Did not perform checkin because device {0} was not found", deviceId);
                Logger.TraceEnd();
                return null;
            }

            // Only checkin the device if LastCheckIn is null or expired
            if (!overrideCheckinThrottle && device.LastCheckIn != null && device.LastCheckIn.Value.AddSeconds(DeviceCheckInConfig.CheckinFrequencyInSeconds) >= DateTime.Now)
            {
                // Throttle example: with CheckinFrequencyInSeconds 60 and LastCheckIn 10:00:00, a
                // call at 10:00:59 or exactly 10:01:00 returns null, while a call at 10:01:01
                // proceeds. overrideCheckinThrottle skips this test, and a device that never
                // checked in is never throttled.
                Logger.WarnFormat("Did not perform checkin due to checkin throttle", CultureInfo.CurrentCulture);
                Logger.TraceEnd();
                return null;
            }

            // True selects the default client below: the device uses the default connection, or
            // fewer than two connection tokens were supplied, null included. Example: tokens for
            // connections 3 and 5 and a device on connection 5 give false, so connection 5's
            // client and token are used.
            var checkMulti = !device.IsNotNull() || IsDefaultMCConnection(device.McConnectionId) || !(mcConnections?.Count > 1);

            var dorriRoAction = "{ \"Action\": \"CheckIn\" }";

            // A non-empty assume-role token marks the call as SA, and the watcher connection then
            // gets the device header before watching starts.
            var isSA = !assumeRoleTokenId.IsNullOrEmpty();
            if (isSA)
            {
                DeviceWatcherService.Connection.ApplyDeviceHeader(device.McDeviceId);
            }

            // Published before the action is sent, so the started event goes out even when the
            // action or the client lookup below throws.
            PublishCheckinStarted(identity, device, isSA);

            if (watchForCheckin)
            {
                // The watch task is created before the device action is issued, so both run at the
                // same time and are awaited together further down.
                deviceCheckingResult = DeviceWatcherService.WatchDevice(device.McDeviceId, timoutInMillisecons, currentTimeSpan, mcConnections?.Keys, assumeRoleTokenId);
            }

            Task actionResult;
            if (checkMulti)
            {
                // bypassLicenseCheck only switches to the no-license-check variant of the default
                // client; both receive the assume-role token.
                actionResult = (bypassLicenseCheck ? GetDefaultMcPublicServiceClientNoLicenseCheck(assumeRoleTokenId) : GetDefaultMcPublicServiceClient(assumeRoleTokenId)).ExecuteDeviceAction(device.McDeviceId, dorriRoAction);
            }
            else
            {
                var mcId = device.McConnectionId.Value;
                var selectedMcPublicService = bypassLicenseCheck ? GetMcPublicServiceNoLicenseCheck(mcId) : GetMcPublicServiceClient(mcId);

                if (selectedMcPublicService == null)
                {
                    Logger.WarnFormat("Failed to obtain client for MC connection ID {0}. Returning failure.", mcId);
                    throw new InvalidOperationException($"Failed to obtain client for MC connection ID {mcId}.");
                }

                //Let's verify the MC Connection ID is valid and grab the corresponding token value from the bearer token parameter
                var connectionHeader = mcConnections?.FirstOrDefault(t =>
                    t.Key.Equals(mcId.ToString(CultureInfo.InvariantCulture),
                        StringComparison.OrdinalIgnoreCase));
                // connectionHeader is null when mcConnections is null and a default pair with a
                // null Key when no key matches mcId's invariant-culture text case-insensitively;
                // both cases throw here.
                if (connectionHeader?.Key == null)
                {
                    Logger.WarnFormat("No token supplied for MC connection ID {0}. Returning failure.", mcId);
                    throw new InvalidOperationException($"No token supplied for MC connection ID {mcId}.");
                }
                // The matched pair's value is applied as the token on the selected client before
                // the action runs on it.
                selectedMcPublicService.Connection.ApplyToken(connectionHeader.Value.Value);
                actionResult = selectedMcPublicService.ExecuteDeviceAction(device.McDeviceId, dorriRoAction);
            }


            // Wait for record in DB and update LastCheckin to Now
            if (deviceCheckingResult != null)
            {
                // If either the watcher or the action faults, WhenAll rethrows and LastCheckIn is
                // left unchanged.
                await Task.WhenAll(deviceCheckingResult, actionResult);
                var result = deviceCheckingResult.Result;
                device.LastCheckIn = DateTime.Now;
                DeviceDataProvider.Update(device, ~DeviceDataColumns.LastCheckIn);

                if (result != null)
                {
                    // The result's DeviceId is overwritten with the id the caller passed, prefixed
                    // or not.
                    result.DeviceId = deviceId;
                }
                Logger.TraceEnd();
                return result;
            }

            // Without watching, the action is only awaited and LastCheckIn is not updated, so the
            // throttle does not advance from this call.
            await actionResult;
            Logger.TraceEnd();
            return null;
        }

        /// <summary>
        /// Returns the device untouched when it is null or lacks Manufacturer or Model; otherwise
        /// stores the looked-up specs as JSON in Specs. Any lookup failure leaves Specs as an empty
        /// string and is logged, not rethrown.
        /// </summary>
        private async Task<DeviceModel> AddSpecsIfRequired(DeviceModel device)
        {
            if (device?.Manufacturer == null || device.Model == null)
            {
                return device;
            }

            try
            {
                var specs =
                    await ModelSpecsDataProvider.GetModelSpecsAsync(device.Manufacturer, device.Model, device.OSVersion, CancellationToken.None);

                device.Specs = JsonConvert.SerializeObject(specs);
            }
            catch (Exception ex)
            {
                device.Specs = string.Empty;
                Logger.Error("Failed to get device specs: {}", ex);
            }

            return device;
        }

        /// <summary>
        /// Get default mobicontrol access token to be used for OTA service.
        /// </summary>
        /// <param name="mcConnectionId">MobiControl Connection ID to fetch the service token for,
        /// used when the identity is a device service identity.
        /// </param>
        /// <returns>MC access token</returns>
        private async Task<string> GetMobicontrolAccessTokenAsync(int mcConnectionId)
        {
            // Device service identities get a per-connection service token, and any failure there
            // surfaces only as PublicSecurityException. Other identities get the session's default
            // token, and mcConnectionId is ignored.
            if (Identity.HasClaim("Service", "Device"))
            {
                try
                {
                    var result = await mobiControlClientProvider.GetMcServiceToken(mcConnectionId);
                    return result.Token;
                }
                catch
                {
                    throw new PublicSecurityException();
                }
            }
            else
            {
                return await sessionService.GetDefaultMobiControlAccessToken(Identity);
            }
        }

        /// <inheritDoc cref="IDeviceProvider.GetDeviceAsync" />
        public async Task<DeviceModel> GetDeviceAsync(
            int? mcConnectionId,
            IMcPublicService selectedMcPublicService,
            string mcDeviceId,
            bool bypassLicenseCheck)
        {
            // The version comes from the given connection or the default one and is passed into
            // the model conversion; it runs outside the try, so its failures are not handled
            // below.
            var version = await mcInfoService.GetVersionAsync(mcConnectionId.HasValue ? mcConnectionId.GetValueOrDefault() : mobiControlClientProvider.GetDefaultConnectionId());
            DeviceModel device = null;
            try
            {
                Logger.Debug("Invoking MobiControl Devices service");
                // Blocking on Result wraps failures in AggregateException, which is the only
                // exception type the catch below unpacks.
                var mcDevice = selectedMcPublicService
                    .GetDevice(mcDeviceId, bypassLicenseCheck)
                    .Result;

                if (mcDevice != null)
                {
                    device = ConvertToDeviceModel(mcDevice, mcConnectionId, version);
                    // Only a device MobiControl actually returned is converted and upserted; a
                    // null response makes the method return null.
                    UpsertDeviceData(device);
                }
            }
            catch (AggregateException e)
            {
                RestRequestException restException = e.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();

                PublicSecurityException securityException =
                    e.InnerExceptions.OfType<PublicSecurityException>().FirstOrDefault();

                // The security exception is checked first, so when both kinds are present the
                // license error wins.
                if (securityException != null)
                {
                    Logger.Error($"License expired: Failed to obtain device {mcDeviceId} due to an expired license. Original exception: {e}");
                    throw new LicenseExpiredException("Unable to establish a connection with the Device due to an expired license");
                }

                if (restException != null)
                {
                    if (restException.StatusCode.In(HttpStatusCode.Forbidden, HttpStatusCode.InternalServerError))
                    {
                        // In case of a 403 or 500 we should see if we can get the data from the database.
                        var dbDevice = DeviceDataProvider.GetAsync(mcDeviceId).Result;
                        // On 403 or 500 the stored record is returned with IsActive false; with no
                        // stored record the method returns null.
                        if (dbDevice != null)
                        {
                            // It does. So we will create a model with isActive false.
                            device = dbDevice.ToModel();
                            device.IsActive = false;
                            Logger.Debug("Successfully received Device response containing");
                            Logger.TraceEnd();
                            return device;
                        }

                        Logger.DebugFormat("User is not authorized to device {0} or the device does not exist", mcDeviceId);
                        return device;
                    }

                    // any other status will simply result in failure
                    Logger.Error("Request to MobiControl failed.", restException);
                    // Any other HTTP status becomes a generic failure without a database fallback.
                    throw new InvalidOperationException("Failed to obtain devices from server");
                }
                Logger.Error("Unexpected or Unsupported device content returned by MobiControl", e);
                // An AggregateException holding neither a REST nor a security exception is
                // rethrown as is.
                throw;
            }
            return device;
        }

        /// <inheritDoc cref="IDeviceProvider.GetInstalledApplicationsAsync" />
        public async Task<DeviceModel> GetInstalledApplicationsAsync(int? connectionId, DeviceModel dev, bool bypassLicenseCheck)
        {
            // The service token is requested for connectionId, or for the default connection when
            // it has no value.
            var jsonWebTokenResponse =
                await sessionService.GetMcServiceToken(connectionId.GetValueOrDefault(mobiControlClientProvider.GetDefaultConnectionId()));

            // Without a device, a service token or a device id, dev is returned untouched and
            // HasDorriroAgent keeps its previous value.
            if (dev is not null
                && !string.IsNullOrEmpty(jsonWebTokenResponse?.Token)
                && !string.IsNullOrWhiteSpace(dev.McDeviceId))
            {
                var selectedMcPublicService = GetMcPublicServiceClient(connectionId);

                selectedMcPublicService.Connection.ApplyToken(jsonWebTokenResponse.Token);

                var installedApplications =
                    await selectedMcPublicService.GetInstalledApplications(dev.McDeviceId, bypassLicenseCheck);
                // Example: Android_Rugged uses "net.dratavo.dorriro", WindowsCE uses
                // "dorriro.agent", and every other platform uses the display name.
                var dorriRoAgentName = dev.PlatformId switch
                {
                    (int)PlatformFamily.Android or (int)PlatformFamily.Android_Rugged => "net.dratavo.dorriro",
                    (int)PlatformFamily.WindowsCE => "dorriro.agent",
                    _ => "DRATAVO DorriRo Agent"
                };

                // A null application list counts as no agent; names are compared
                // case-insensitively with invariant culture.
                var dorriRoApplication = installedApplications is null
                    ? false
                    : installedApplications.Any(ia => string.Equals(ia.Name, dorriRoAgentName, StringComparison.InvariantCultureIgnoreCase));

                dev.HasDorriroAgent = dorriRoApplication;
            }
            return dev;
        }

        private async Task<IEnumerable<Dratavo.DorriRo.Service.Contracts.Device.DeviceGroupModel>> GetDeviceGroupsApiCall(
            IMcPublicService service,
            string parentPath)
        {
            // Retries only on a null or empty result, up to RetryCount times, so at most
            // RetryCount + 1 calls; exceptions are not retried. After the last attempt the null or
            // empty result is still converted. The lambda's parameter is the shared token source's
            // cancellation token and is not used by the call.
            var deviceGroups = await Policy
                .HandleResult<IEnumerable<McDeviceGroupModel>>(result => result == null || result.Count() == 0)
                .RetryAsync(RetryConfig.RetryCount, (result, index, context) =>
                {
                    Logger.DebugFormat("Retrying GetDeviceGroupsApiCall: Policy - {0}, path - {1}, index {2}",
                        context.PolicyKey, parentPath, index);
                }).ExecuteAsync((timeout) => service.GetDeviceGroups(parentPath, RetryConfig.HttpRequestTimeoutInMillisecs), RetryConfig.CancellationTokenSource.Token);
            return DeviceGroupModelExtensions.ToDeviceGroupModel(deviceGroups);
        }
    }
}
