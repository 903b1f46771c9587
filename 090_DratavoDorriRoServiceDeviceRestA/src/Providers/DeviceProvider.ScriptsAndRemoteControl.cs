/*
 * Routes MobiControl work for the device provider: it updates, deletes and adds action scripts,
 * runs device actions, builds remote-control session data and its websocket address, reads
 * remote-control permissions, lists device groups, and maps MobiControl device records into
 * DeviceModel. Most methods first resolve external MobiControl tokens through
 * GetExternalMcTokensAsync, then choose either a client bound to one MobiControl connection or the
 * default client, with bypassLicenseCheck selecting the license-free lookup where offered.
 * Connection-specific clients are shared objects whose Connection is given a token through
 * ApplyToken, so the token must be applied before each request is sent on that client.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using Newtonsoft.Json;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device.Database.Interface;
using Dratavo.DorriRo.Service.Device.RestApi.Models;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Service.Device.RestApi.Properties;
using Dratavo.DorriRo.Framework.RestApi;
using Dratavo.DorriRo.Framework.RestApi.Models;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    /// <summary>
    /// Implements the <see cref="IDeviceProvider"/>.
    /// </summary>
    /// <seealso cref="IDeviceProvider" />
    public partial class DeviceProvider : IDeviceProvider
    {
        /// <summary>
        /// With a connectionId, the first token pair is used and its key must parse as an integer
        /// connection id. A missing key, a non-numeric key or no client for that id gives a 400
        /// response rather than an exception. Without a connectionId the default client is used,
        /// and assumeRoleTokenId is passed on to it.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateDeviceScriptAsync(string referenceId, string content, string connectionId = null, bool bypassLicenseCheck = false, string assumeRoleTokenId = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(connectionId))
                {
                    // Only one id is requested, so FirstOrDefault is enough; on an empty result
                    // the pair is the default value with a null Key, which the check below
                    // rejects.
                    var kvPair = (await GetExternalMcTokensAsync(new[] { connectionId }, true, assumeRoleTokenId)).FirstOrDefault();
                    // A key of "3" yields connection id 3; a key of "abc" fails TryParse and ends
                    // in the 400 below.
                    if (!string.IsNullOrEmpty(kvPair.Key) && int.TryParse(kvPair.Key, out var iMcConnectionId))
                    {
                        var mcPublicClient = bypassLicenseCheck ?
                            GetMcPublicServiceNoLicenseCheck(iMcConnectionId) : GetMcPublicServiceFromConnectionId(iMcConnectionId);
                        if (mcPublicClient is not null)
                        {
                            // The external token has to be on the connection before the request,
                            // because the client is looked up by connection id and is not created
                            // for this call.
                            mcPublicClient.Connection.ApplyToken(kvPair.Value);
                            return await mcPublicClient.UpdateActionScript(referenceId, content);
                        }
                        else
                        {
                            Log.DebugFormat("No MC Public Service available for {0} McConnectionId.", iMcConnectionId);
                        }
                    }
                    else
                    {
                        Log.Debug("The input externalMCTokens parameter does not have McConnectionId.");
                    }

                    // Shared exit for both failure branches above, so a caller cannot tell a
                    // missing client from an unusable token key.
                    return new HttpResponseMessage(HttpStatusCode.BadRequest);
                }
                else
                {
                    var mcPublicService = bypassLicenseCheck ?
                        GetDefaultMcPublicServiceClientNoLicenseCheck(assumeRoleTokenId) : GetDefaultMcPublicServiceClient(assumeRoleTokenId);

                    return await mcPublicService.UpdateActionScript(referenceId, content);
                }
            }
            catch (AggregateException ex)
            {
                // We don't want to log full stack trace for RestRequestException because its content contains been logged already in BaseProvider.cs
                var innerException = ex.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                // Only a RestRequestException whose status is not 500 is logged here; a 500 one or
                // any other inner exception is not logged, yet every AggregateException still
                // becomes a 400. Exception types other than AggregateException are not caught.
                if (innerException is not null && innerException.StatusCode != HttpStatusCode.InternalServerError)
                {
                    Log.Error("Request to v14 MobiControl API failed. ", innerException);
                }

                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Follows the same routing and failure rules as UpdateDeviceScriptAsync, but sends a
        /// delete for the script reference instead of new content.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteDeviceScriptAsync(string referenceId, string connectionId = null, bool bypassLicenseCheck = false, string assumeRoleTokenId = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(connectionId))
                {
                    var kvPair = (await GetExternalMcTokensAsync(new[] { connectionId }, true, assumeRoleTokenId)).FirstOrDefault();
                    if (!string.IsNullOrEmpty(kvPair.Key) && int.TryParse(kvPair.Key, out var iMcConnectionId))
                    {
                        var mcPublicClient = bypassLicenseCheck ?
                            GetMcPublicServiceNoLicenseCheck(iMcConnectionId) : GetMcPublicServiceFromConnectionId(iMcConnectionId);
                        if (mcPublicClient is not null)
                        {
                            mcPublicClient.Connection.ApplyToken(kvPair.Value);
                            return await mcPublicClient.DeleteActionScript(referenceId);
                        }
                        else
                        {
                            Log.DebugFormat("No MC Public Service available for {0} McConnectionId.", iMcConnectionId);
                        }
                    }
                    else
                    {
                        Log.Debug("The input externalMCTokens parameter does not have McConnectionId.");
                    }

                    return new HttpResponseMessage(HttpStatusCode.BadRequest);
                }
                else
                {
                    var mcPublicService = bypassLicenseCheck ?
                        GetDefaultMcPublicServiceClientNoLicenseCheck(assumeRoleTokenId) : GetDefaultMcPublicServiceClient(assumeRoleTokenId);

                    return await mcPublicService.DeleteActionScript(referenceId);
                }
            }
            catch (AggregateException ex)
            {
                // We don't want to log full stack trace for RestRequestException because its content contains been logged already in BaseProvider.cs
                var innerException = ex.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                if (innerException is not null && innerException.StatusCode != HttpStatusCode.InternalServerError)
                {
                    Log.Error("Request to v14 MobiControl API failed. ", innerException);
                }

                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Routes like the update and delete methods but returns the string produced by
        /// AddNewActionScript, and reports every failure by throwing an HttpResponseException with
        /// status 500 instead of returning a response. replaceExisting is passed unchanged to the
        /// client.
        /// </summary>
        public async Task<string> AddNewDeviceScriptAsync(McNewScript newScript, bool replaceExisting = false, string connectionId = null, bool bypassLicenseCheck = false, string assumeRoleTokenId = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(connectionId))
                {
                    var kvPair = (await GetExternalMcTokensAsync(new[] { connectionId }, true, assumeRoleTokenId)).FirstOrDefault();
                    if (!string.IsNullOrEmpty(kvPair.Key) && int.TryParse(kvPair.Key, out var iMcConnectionId))
                    {
                        var mcPublicClient = bypassLicenseCheck ?
                            GetMcPublicServiceNoLicenseCheck(iMcConnectionId) : GetMcPublicServiceFromConnectionId(iMcConnectionId);
                        if (mcPublicClient is not null)
                        {
                            mcPublicClient.Connection.ApplyToken(kvPair.Value);
                            return await mcPublicClient.AddNewActionScript(newScript, replaceExisting);
                        }
                        else
                        {
                            Log.DebugFormat("No MC Public Service available for {0} McConnectionId.", iMcConnectionId);
                            // This throw is inside the try, but the catch handles only
                            // AggregateException, so the HttpResponseException reaches the caller
                            // unchanged.
                            throw new HttpResponseException(HttpStatusCode.InternalServerError);
                        }
                    }
                    else
                    {
                        Log.Debug("The input externalMCTokens parameter does not have McConnectionId.");
                        throw new HttpResponseException(HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    var mcPublicService = bypassLicenseCheck ?
                        GetDefaultMcPublicServiceClientNoLicenseCheck(assumeRoleTokenId) : GetDefaultMcPublicServiceClient(assumeRoleTokenId);

                    return await mcPublicService.AddNewActionScript(newScript, replaceExisting);
                }
            }
            catch (AggregateException ex)
            {
                // We don't want to log full stack trace for RestRequestException because its content contains been logged already in BaseProvider.cs
                var innerException = ex.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                if (innerException is not null && innerException.StatusCode != HttpStatusCode.InternalServerError)
                {
                    Log.Error("Request to v14 MobiControl API failed. ", innerException);
                }

                // Every AggregateException ends here as a 500, whether or not it was logged above.
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Executes the device action.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="actionContent">Xml content for action</param>
        /// <param name="connectionIds">The list of <see cref="IMcConnectionModel"/> Ids whose Tokens are to be used to get response from API.</param>
        /// <param name="bypassLicenseCheck"></param>
        /// <returns>The async task.</returns>
        [ExcludeFromCodeCoverage]
        public async Task<HttpResponseMessage> ExecuteDeviceActionAsync(string deviceId, string actionContent, IEnumerable<string> connectionIds, bool bypassLicenseCheck = false, string assumeRoleTokenId = null)
        {
            Log.TraceBegin();

            // Tokens are requested for every given connection id with false as the second
            // argument, whereas the script methods pass true.
            var externalMCTokens = await GetExternalMcTokensAsync(connectionIds, false, assumeRoleTokenId);
            // Only whether the id carries a prefix is logged, not the id itself.
            Log.InfoFormat("mcDeviceId has {0}", deviceId.IsSADeviceId() ? "prefix" : "no prefix");
            HttpResponseMessage response;
            // The stored device record decides the route: its McConnectionId picks the client and
            // its McDeviceId is what gets sent.
            var deviceDetail = await DeviceDataProvider.GetAsync(deviceId);

            // The external route needs all three conditions: a stored record, a connection that is
            // not the default one, and a token map. If any fails, the default client is used with
            // the incoming deviceId.
            if (deviceDetail.IsNotNull() && !IsDefaultMCConnection(deviceDetail.McConnectionId) && externalMCTokens is not null)
            {
                var mcConnectionId = deviceDetail.McConnectionId.Value;

                var selectedMcPublicService = bypassLicenseCheck ?
                    GetMcPublicServiceNoLicenseCheck(mcConnectionId) : GetMcPublicServiceFromConnectionId(mcConnectionId);

                if (selectedMcPublicService is not null)
                {
                    // Token keys are matched against the invariant-culture text of the connection
                    // id, ignoring case, so id 12 matches key "12". With no match the pair is the
                    // default and ApplyToken receives a null value.
                    var token = externalMCTokens.FirstOrDefault(t => t.Key.Equals(mcConnectionId.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase));
                    selectedMcPublicService.Connection.ApplyToken(token.Value);
                    // The external route sends the stored McDeviceId, not the deviceId the caller
                    // passed.
                    response = await selectedMcPublicService.ExecuteDeviceAction(deviceDetail.McDeviceId, actionContent);
                }
                else
                {
                    Log.WarnFormat("Failed to obtain client for MC connection ID {0}. Returning failure.", mcConnectionId);
                    // A missing client produces a 500 response object; nothing is thrown.
                    response = new HttpResponseMessage(HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                var selectedMcPublicService = bypassLicenseCheck ?
                    GetDefaultMcPublicServiceClientNoLicenseCheck(assumeRoleTokenId) : GetDefaultMcPublicServiceClient(assumeRoleTokenId);

                // The default route sends the caller's deviceId as given.
                response = await selectedMcPublicService.ExecuteDeviceAction(deviceId, actionContent);
            }

            Log.TraceEnd();

            return response;
        }

        /// <summary>
        /// Builds an Execute operation message for the device, using its id and family with
        /// "device" as source, and publishes it on "Device.Checkin.Started". When watchForCheckin
        /// is true the user id is read with false as argument, otherwise with the default argument.
        /// The task returned by PublishAsync is not awaited, so this method returns before
        /// publishing completes and any publish failure is not seen here.
        /// </summary>
        private void PublishCheckinStarted(IIdentity identity, DeviceData deviceData, bool watchForCheckin)
        {
            var contents = new OperationMessageContent<CheckinAction>
            {
                Operation = ResourceOperation.Execute,
                ElementId = deviceData.DeviceId,
                ParentId = null,
                ElementType = deviceData.Family,
                ElementSource = "device",
                UserId = watchForCheckin ? identity.GetUserInfoPublicId(false) : identity.GetUserInfoPublicId(),
                OldValue = null
            };

            Log.Debug(contents);

            Messenger.PublishAsync("Device.Checkin.Started", contents);
        }

        /// <summary>
        /// Gets the remote control data.
        /// </summary>
        /// <param name="deviceId">The device Id.</param>
        /// <returns>The async task.</returns>
        [ExcludeFromCodeCoverage]
        public Task<RemoteControlModel> GetRemoteControlDataAsync(string deviceId, string assumeRoleTokenId = null)
        {
            // Passing null for the connection id and the connection list means the routing in the
            // main overload depends only on whether the device id carries an external identity and
            // on the token lookup for a null list.
            return GetRemoteControlDataAsync(deviceId, null, null, assumeRoleTokenId: assumeRoleTokenId);
        }

        /// <summary>
        /// Gets the remote control data.
        /// </summary>
        /// <param name="mcDeviceId">The McDevice Id.</param>
        /// <param name="mcConnectionId">The McConnection Id.</param>
        /// <returns>The async task.</returns>
        /// <exception cref="System.ArgumentNullException">When the device ID is not provided.</exception>
        public async Task<RemoteControlModel> GetRemoteControlDataAsync(string mcDeviceId, int? mcConnectionId, IEnumerable<string> connectionIds, string requestHost = null, int? requestPort = null, string assumeRoleTokenId = null)
        {
            // Validates the id and session, resolves tokens, then picks the default or an external
            // MobiControl connection. Within either route it picks the public or private API by
            // MobiControl version and a feature toggle. The returned JSON becomes the model's
            // Data, and the model's Uri is the remote-control websocket address built from the
            // request host or the read-only host.
            Log.TraceBegin();

            Log.Info("Getting Data for initializing Remote Control");

            if (string.IsNullOrWhiteSpace(mcDeviceId))
            {
                throw new ArgumentNullException("mcDeviceId");
            }

            // When no assumed role is given, the default private client must already hold a
            // session id, otherwise the call is rejected before any token lookup.
            if (assumeRoleTokenId.IsNullOrEmpty() && string.IsNullOrWhiteSpace(GetDefaultMcPrivateServiceClient().GetSessionId()))
            {
                throw new InvalidOperationException("A Valid Session ID is required to search devices.");
            }
            var externalMCTokens = await GetExternalMcTokensAsync(connectionIds, false, assumeRoleTokenId);
            Log.InfoFormat("mcDeviceId has {0}", mcDeviceId.IsSADeviceId() ? "prefix" : "no prefix");

            var deviceExternalId = mcDeviceId.GetDeviceExternalIdentity();
            // When the id yields an external identity, its ExternalDeviceId is what goes to
            // MobiControl; otherwise mcDeviceId is sent as given.
            var extDeviceId = deviceExternalId == null ? mcDeviceId : deviceExternalId.ExternalDeviceId;

            string rcData = null;

            // && binds tighter than ||, so the default route is taken when no connection id and no
            // external identity are present, or whenever the token map is null. Example:
            // connection id null, external identity present, tokens non-null gives the external
            // route.
            if (!mcConnectionId.HasValue && deviceExternalId is null ||
                externalMCTokens is null) //Fall back to sti embedded MobiControl
            {
                var mcPublicService = GetDefaultMcPublicServiceClient(assumeRoleTokenId);

                var mcVersion = mcPublicService.McVersion;

                // The public API is used only from McVersion2024 on and only while
                // "UseMCPrivateAPIForRC" is off; turning the toggle on forces the private API on
                // any version.
                if (mcVersion >= McVersion2024 && !FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"))
                {
                    Log.VerboseFormat(McRAGetApiMessage, "public", "control data", mcVersion.ToString(), FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"));
                    // Use MC public API to retrieve RCData
                    var httpContent = CreateJsonHttpContentForDevice(true, extDeviceId);
                    rcData = await mcPublicService.CreateRemoteControlSession(extDeviceId, httpContent);
                }
                else
                {
                    Log.VerboseFormat(McRAGetApiMessage, "private", "control data", mcVersion.ToString(), FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"));
                    // Use MC private API to retrieve RCData
                    var httpContent = CreateJsonHttpContentForDevice(false, extDeviceId);
                    rcData = await GetDefaultMcPrivateServiceClient().GetRemoteControlData(httpContent);
                }
            }
            else
            {
                //Get external controller
                mcConnectionId = mcConnectionId is null ? deviceExternalId.McConnectionId : mcConnectionId;
                // An unmatched key leaves token.Value null, and that null is passed to both client
                // lookups below.
                var token = externalMCTokens.FirstOrDefault(t => t.Key.Equals(mcConnectionId.Value.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase));
                var selectedMcPublicService = GetMcPublicServiceFromConnectionId(mcConnectionId.Value, token.Value);
                if (selectedMcPublicService is not null)
                {
                    var mcVersion = selectedMcPublicService.McVersion;

                    if (mcVersion >= McVersion2024 && !FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"))
                    {
                        Log.VerboseFormat(McRAGetApiMessage, "public", "control data", mcVersion.ToString(), FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"));
                        // Use MC public API to retrieve RCData
                        var httpContent = CreateJsonHttpContentForDevice(true, extDeviceId);
                        // Unlike the default route, this branch waits on the task through Result
                        // instead of await.
                        rcData = selectedMcPublicService.CreateRemoteControlSession(extDeviceId, httpContent).Result;
                    }
                    else
                    {
                        // The private client is looked up with the same connection id and token;
                        // if none is found rcData stays null.
                        var mcPrivateService = GetPrivateClientForConnectionId(mcConnectionId.Value, token.Value);
                        if (mcPrivateService.IsNotNull())
                        {
                            Log.VerboseFormat(McRAGetApiMessage, "private", "control data", mcVersion.ToString(), FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"));
                            // Use MC private API to retrieve RCData
                            var httpContent = CreateJsonHttpContentForDevice(false, extDeviceId);
                            rcData = mcPrivateService.GetRemoteControlData(httpContent).Result;
                        }
                        else
                        {
                            Log.WarnFormat("Failed to obtain remote control data for device {0}. Returning empty data.", extDeviceId);
                        }
                    }
                }
                else
                {
                    Log.WarnFormat("Failed to obtain client for MC connection ID {0}. Returning empty data.", mcConnectionId.Value);
                }
            }
            // Null or empty data is only logged; the method still returns a model and a Uri.
            if (rcData.IsNullOrEmpty()) Log.Error("Unexpected or Unsupported device RC data returned by MobiControl");
            // Deserialization is skipped when rcData is empty, leaving the data null; the error above is only logged.
            var jsonDeserializedObject = rcData.IsNullOrEmpty() ? null : JsonConvert.DeserializeObject<object>(rcData);

            var remoteControlModel = new RemoteControlModel
            {
                Data = jsonDeserializedObject
            };

            // The initial empty value is always replaced by the assignment below.
            string rcHost = string.Empty;

            var readOnlyUri = new Uri(ReadOnlyHostProvider.GetValraNixUri().Uri);
            rcHost = (requestHost ?? readOnlyUri.Host) + ":" +
                     (requestPort ?? readOnlyUri.Port).ToString(CultureInfo.InvariantCulture) +
                     readOnlyUri.AbsolutePath + "/remotecontrol/wss";

            if (mcConnectionId.HasValue)
            {
                // Continuing the example with connection 5:
                // "gw.local:8443/api/remotecontrol/wss/5".
                rcHost = rcHost + "/" + mcConnectionId;
            }

            // in this case, we need to ensure the 401.0 Unauthorized ERORR doesn't happen
            // we append deviceId to request parameter to bypass the 401.0 Unauthorized ERORR in Web Gateway side (SecurityEnforcementModule.cs CheckTriggerRestriction)
            if (!assumeRoleTokenId.IsNull())
            {
                // The query string goes after the connection suffix, giving
                // ".../remotecontrol/wss/5?x-device-id=..."; the value is inserted as given,
                // without URL encoding.
                rcHost += $"?x-device-id={assumeRoleTokenId}";
            }

            remoteControlModel.Uri = rcHost;

            Log.InfoFormat("rcHost is : {0}", rcHost);

            Log.TraceEnd();

            return remoteControlModel;
        }

        /// <summary>
        /// A session id is required unless an assumed role token is given, and a device id is
        /// always required; both checks throw before the try. The device id is parsed against the
        /// resolved tokens to find its source, and only MobiControl and external MobiControl
        /// devices are asked for permissions. Any exception raised inside the try is logged and
        /// yields 0, as do unmanaged devices, Android integrated browser devices and any source not
        /// listed.
        /// </summary>
        public async Task<long> GetRemoteControlPermissionsAsync(string sessionId, string deviceId, IEnumerable<string> connectionIds, string assumeRoleTokenId = null)
        {
            Log.TraceBegin();

            if (string.IsNullOrEmpty(assumeRoleTokenId) && string.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentNullException("sessionId");
            }

            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentNullException("deviceId");
            }

            var externalMCTokens = await GetExternalMcTokensAsync(connectionIds, false, assumeRoleTokenId);

            long permissions = 0;

            try
            {
                // Strips a "MCSessionId=" prefix in any letter case, so "mcsessionid=abc" becomes
                // "abc"; with an assumed role and no session, id stays null.
                var id = sessionId?.Replace("MCSessionId=", string.Empty, StringComparison.OrdinalIgnoreCase);

                var deviceSource = ParseDeviceId(deviceId, externalMCTokens).DeviceSource;
                switch (deviceSource)
                {
                    case Models.DeviceSource.UnmanagedDevice:
                        permissions = 0;
                        break;
                    case Models.DeviceSource.MobiControl:
                    case Models.DeviceSource.ExternalMobiControl:
                        // The original deviceId is passed on here, not the parsed result.
                        permissions = await GetDevicePermissions(id, deviceId, externalMCTokens, assumeRoleTokenId);
                        break;
                    case Models.DeviceSource.AndroidIntegratedBrowser:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WarnFormat("Failed to obtain remote control permissions for device {0}. Returning empty permission set.", deviceId);
                Log.Error("GetRemoteControlPermissionsAsync failed", ex);
            }

            Log.TraceEnd();

            return permissions;
        }

        /// <summary>
        /// Gets all device groups.
        /// </summary>
        /// <returns>Device groups.</returns>
        public async Task<IEnumerable<DeviceGroupModel>> GetDeviceGroupsAsync(string parentPath, string referenceId, int? mcConnectionId, IEnumerable<string> connectionIds, string assumeRoleTokenId = null)
        {
            // parentPath and referenceId are mutually exclusive, but both may be empty. The
            // default client is the starting choice and is replaced only when a valid connection
            // has its own client. Callers holding the "Service"/"Device" claim get a service token
            // for the connection; others use their default access token plus the external tokens.
            // A referenceId is turned into a "referenceId:" path query and needs MobiControl 14.0
            // or later.
            if (!parentPath.IsNullOrEmpty() && !referenceId.IsNullOrEmpty())
            {
                throw new InvalidInputException(Resources.DualParametersInvalidInput);
            }

            var selectedMcPublicService = GetDefaultMcPublicServiceClient(assumeRoleTokenId);
            var pathQuery = parentPath;

            //Provide the default MC Token here
            string token;
            var externalMcTokens = new Dictionary<string, string>();

            if (Identity.HasClaim("Service", "Device"))
            {
                try
                {
                    // Any failure while fetching the service token becomes 403, and the original
                    // exception is discarded.
                    token = (await mobiControlClientProvider.GetMcServiceToken(mcConnectionId)).Token;
                }
                catch
                {
                    throw new HttpResponseException(HttpStatusCode.Forbidden);
                }

                // The key uses ToUIString so the lookup further down, which formats the id the
                // same way, finds this token.
                externalMcTokens[mcConnectionId.ToUIString()] = token;
            }
            else
            {
                // This branch waits on the default-token task through Result, while the next line
                // awaits.
                token = sessionService.GetDefaultMobiControlAccessToken(Identity).Result;
                externalMcTokens = await GetExternalMcTokensAsync(connectionIds, false, assumeRoleTokenId);
            }


            if (mcConnectionId.HasValue)
            {
                // An unknown connection id is rejected as invalid input before any client or token
                // is chosen.
                if (GetMConnection(mcConnectionId) is null)
                {
                    throw new InvalidInputException(Resources.InvalidMcConnectionId);
                }

                var foundMcPublicServiceFromConnectionId = GetMcPublicServiceFromConnectionId(mcConnectionId);
                var currentExternalToken = externalMcTokens.FirstOrDefault(t => t.Key.Equals(mcConnectionId.ToUIString(), StringComparison.OrdinalIgnoreCase));

                if (foundMcPublicServiceFromConnectionId is not null)
                {
                    selectedMcPublicService = foundMcPublicServiceFromConnectionId;
                    // An empty or missing token leaves the client's current connection token in
                    // place.
                    if (!string.IsNullOrEmpty(currentExternalToken.Value))
                    {
                        selectedMcPublicService.Connection.ApplyToken(currentExternalToken.Value);
                        token = currentExternalToken.Value;
                    }
                }
            }

            if (!referenceId.IsNullOrEmpty())
            {
                // The version check uses the given connection, or the default connection when none
                // is given; a null version is allowed through.
                var version = await mcInfoService.GetVersionAsync(mcConnectionId ?? mobiControlClientProvider.GetDefaultConnectionId());

                if ((version != null) && (version < McVersion140))
                {
                    throw new InvalidInputException(Resources.ReferenceIdInvalidInput);
                }

                // Example: referenceId "abc" gives the query "referenceId:abc", replacing any
                // parentPath, which is otherwise passed through as given.
                pathQuery = $"referenceId:{referenceId}";
            }

            return await GetDeviceGroupModels(selectedMcPublicService, pathQuery);
        }

        /// <summary>
        /// Returns null for a null device. User fields stay empty strings when DeviceUserInfo is
        /// absent; otherwise the name is first and last name joined by one space. Memory totals are
        /// null when Memory is null.
        /// </summary>
        private DeviceModel ConvertToDeviceModel(McDeviceModel mobiDevice, int? mcConnectionId, Version mcVersion)
        {
            Log.TraceBegin();

            Log.DebugFormat("mobiDevice.DeviceId:{0}", mobiDevice?.DeviceId ?? "[null]");

            DeviceModel deviceModel = null;

            if (mobiDevice is not null)
            {
                string userName = string.Empty;
                string userDomain = string.Empty;
                string userIdentifier = string.Empty;
                string userPhoneNumber = string.Empty;
                if (mobiDevice.DeviceUserInfo is not null)
                {
                    userName = mobiDevice.DeviceUserInfo.FirstName + " " + mobiDevice.DeviceUserInfo.LastName;
                    userPhoneNumber = mobiDevice.DeviceUserInfo.PhoneNumber;
                    userDomain = mobiDevice.DeviceUserInfo.DomainName;
                    userIdentifier = mobiDevice.DeviceUserInfo.Identifier;
                }

                long? totalMemory = mobiDevice.Memory?.TotalMemory;
                long? totalStorage = mobiDevice.Memory?.TotalStorage;
                string mcDeviceId = null;
                string deviceId = mobiDevice.DeviceId;

                // A null connection id compares as 0 here through GetValueOrDefault.
                if (mcConnectionId.GetValueOrDefault() != McConnectionModel.DefaultMcConnectionId)
                {
                    mcDeviceId = mobiDevice.DeviceId;
                    // For a non-default connection the raw MobiControl id is kept in McDeviceId
                    // and DeviceId becomes the id generated from it and the connection id; for the
                    // default connection McDeviceId stays null and DeviceId is the raw id.
                    deviceId = mobiDevice.DeviceId.GenerateSADeviceId(mcConnectionId.Value);
                }

                // DeviceDetailsUrl is filled only when mcVersion is greater than McVersion130,
                // otherwise it is empty. HardwareSerialNumber falls back to
                // ManufacturerSerialNumber when null, and IsActive is always true for a converted
                // device.
                deviceModel = new DeviceModel
                {
                    DeviceName = mobiDevice.DeviceName,
                    Family = GetDeviceFamily(mobiDevice),
                    HostName = mobiDevice.HostName,
                    DeviceDetailsUrl = (mcVersion > McVersion130) ? GetDeviceDetailsUrl(mobiDevice, mcConnectionId) : string.Empty,
                    IsAgentOnline = mobiDevice.IsAgentOnline,
                    Kind = mobiDevice.Kind,
                    OSVersion = mobiDevice.OSVersion,
                    SupportsRC = IsUsingRemoteControl(mobiDevice),
                    MacAddress = mobiDevice.MacAddress,
                    Manufacturer = mobiDevice.Manufacturer,
                    Model = mobiDevice.Model,
                    Imei = mobiDevice.IMEI_MEID_ESN,
                    PhoneNumber = mobiDevice.PhoneNumber,
                    IsRemoteViewOnly = SupportedDeviceApis(mobiDevice),
                    LastCheckInTime = mobiDevice.LastCheckInTime,
                    McVersion = mcVersion.ToString(),
                    HardwareSerialNumber = mobiDevice.HardwareSerialNumber ?? mobiDevice.ManufacturerSerialNumber,
                    UserName = userName,
                    UserDomain = userDomain,
                    UserIdentifier = userIdentifier,
                    UserPhoneNumber = userPhoneNumber,
                    McConnectionId = mcConnectionId.GetValueOrDefault(),
                    McDeviceId = mcDeviceId,
                    DeviceId = deviceId,
                    EnrollmentTime = mobiDevice.EnrollmentTime,
                    Mode = mobiDevice.Mode,
                    Path = mobiDevice.Path,
                    DeploymentServerName = mobiDevice.ServerName,
                    AgentVersion = mobiDevice.AgentVersion,
                    IsAgentless = mobiDevice.IsAgentless,
                    LastAgentConnectTime = mobiDevice.LastAgentConnectTime,
                    LastAgentDisconnectTime = mobiDevice.LastAgentDisconnectTime,
                    NetworkConnectionType = mobiDevice.NetworkConnectionType,
                    NetworkRssi = mobiDevice.NetworkRssi,
                    NetworkSsid = mobiDevice.NetworkSsid,
                    ComplianceStatus = mobiDevice.ComplianceStatus,
                    IsAgentCompatible = mobiDevice.IsAgentCompatible,
                    WifiMacAddress = mobiDevice.WifiMac,
                    TotalMemory = totalMemory,
                    TotalStorage = totalStorage,
                    CellularCarrier = mobiDevice.CellularCarrier,
                    NetworkBssid = mobiDevice.NetworkBssid,
                    PlatformId = GetPlatformNumber(mobiDevice.Platform),
                    IsActive = true
                };
            }

            Log.TraceEnd();

            return deviceModel;
        }

        [ExcludeFromCodeCoverage]
        private DeviceModel ConvertToDeviceModel(McDeviceModel mobiDevice, int? mcConnectionId)
        {
            // The configured McVersion string is parsed with the Version constructor, which throws
            // if it is not a valid version string.
            return ConvertToDeviceModel(mobiDevice, mcConnectionId, new Version(DeviceServiceConfig.McVersion));
        }
    }
}
