/*
 * Answers LiveView request messages for device details, flags, the device table, platform and
 * manufacturer targets, filtered devices, filter options, location history, icon hover text and
 * profile configuration bundles. Results come from liveViewDataService, the building client, a
 * per-request MobiControl client or a LANDANIX service. String results are usually passed through
 * HandleXml and then FromJson, and the needed fields are copied onto the incoming message before
 * it is answered. The details, flags and table handlers first find the session for the message's
 * connection and stamp its activity time. Other handlers derive a session id with GetSessionId, or
 * use none. Access to the shared building client is serialized by a one-slot semaphore.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Routing;
using Dratavo.Comm;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Delivery2;
using Dratavo.HelpDesk.Framework.Http.HttpBuilder;
using Dratavo.HelpDesk.Framework.Http.MessageTypes;
using Dratavo.HelpDesk.Service.Contracts.Building;
using Dratavo.MobiControl.Contracts.PublicApi.CollectedData;
using Dratavo.MobiControl.Contracts.PublicApi.CollectedData.Filters;
using Dratavo.ValraNix.Framework.Client.Connection;
using Dratavo.ValraNix.Framework.Configuration.Configuration;
using Dratavo.ValraNix.Framework.Core.Logging;
using Dratavo.ValraNix.Framework.RestApi;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.CommConnections.Common.Connection;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Collected;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Hosting.Client.LiveView;
using Dratavo.DorriRo.LocationService.Hosting.Contracts.Model.Collected;
using Dratavo.DorriRo.LocationService.Hosting.Contracts.Model.Query;
using Dratavo.DorriRo.LocationService.Hosting.Contracts.Protocol.Base;
using Dratavo.DorriRo.LocationService.Hosting.Contracts.Protocol.Enums;
using Dratavo.DorriRo.LocationService.Hosting.Contracts.Protocol.Query;
using Dratavo.DorriRo.LocationService.Hosting.Contracts.Protocol.Response;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Landanix.Contracts;
using Unity;
using LiveView.Xds.Configuration.Unity;
using LiveView.Xds.Models;
using IMessage = Dratavo.ValraNix.Service.Contracts.IMessage;
using Json = System.Text.Json;
using System.Net.Http;

namespace LiveView.Xds
{
    /// <summary>
    /// LiveView service implementation for handling mobile device tracking requests.
    /// </summary>
    internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        /// <summary>
        /// Initial and maximum count are both 1, so only one caller holds the building client at a
        /// time; a Release without a matching Wait would throw SemaphoreFullException.
        /// </summary>
        private readonly SemaphoreSlim buildingClientLock = new(1, 1);

        /// <summary>
        /// Gets device details for the specified device.
        /// </summary>
        /// <param name="message">The LiveView message containing device ID and connection information.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task GetDeviceDetails(LiveViewMessage message)
        {
            logger.Info($"{message.Connection}: LiveView service GetDeviceDetails({message.DeviceId})");

            // The session is looked up by connection, so a socket with no registered session gets
            // an inactive reply and no data is fetched.
            if (!sessionManager.TryGetValue(message.Connection!, out var session))
            {
                logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
                return;
            }

            // Refreshing LastActivity on each request keeps the session marked as in use; the
            // stamp uses local time.
            session.LastActivity = DateTime.Now;

            // The saved-session path is taken only if the session is flagged as saved and its
            // saved record is still found by SessionId; otherwise the live session's details are
            // sent.
            if (session.IsSaved && sessionManager.TryGetSavedSession(session.SessionId, out var savedSession))
            {
                await SendSavedSessionDeviceDetails(savedSession, session, message);
            }
            else
            {
                await SendSessionDeviceDetails(session, message);
            }
        }
        /// <summary>
        /// Gets device flags for the specified device.
        /// </summary>
        /// <param name="message">The LiveView message containing device ID and session information.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task GetDeviceFlags(LiveViewMessage message)
        {
            logger.Info($"{message.Connection}: LiveView service GetDeviceFlags()");

            if (!sessionManager.TryGetValue(message.Connection!, out var session))
            {
                logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
                return;
            }

            session.LastActivity = DateTime.Now;

            // Uses the message's own SessionId rather than the looked-up session's, with a fixed
            // second argument of 0; the session counts as saved only when State equals "saved"
            // exactly, case-sensitive.
            var flagInfo = await liveViewDataService.GetDeviceFlags(message.DeviceId, 0, message.SessionId, message.State == "saved");
            message.FlagInfo = flagInfo;
            message.SendOkResponse();
        }
        /// <summary>
        /// Gets the device table information.
        /// </summary>
        /// <param name="message">The LiveView message containing sorting, pagination, and filtering parameters.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task GetDeviceTable(LiveViewMessage message)
        {
            logger.Info($"{message.Connection}: LiveView service GetDeviceTable()");

            if (!sessionManager.TryGetValue(message.Connection!, out var session))
            {
                logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
                return;
            }

            session.LastActivity = DateTime.Now;

            // The raw table is parsed into a throwaway LiveViewMessage, and only its count and
            // list are copied back onto the request.
            var deviceTable = await liveViewDataService.GetDeviceTable(message.SessionId, message.sort, message.skip, message.take);
            var responseMessage = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(deviceTable));
            message.DeviceCount = responseMessage.DeviceCount;
            message.DeviceList = responseMessage.DeviceList;

            message.Status = "ok";
            message.SendOkResponse();
        }
        /// <summary>
        /// Gets platforms and manufacturers status
        /// </summary>
        /// <param name="message">The LiveView message.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task GetDeviceTarget(LiveViewMessage message)
        {
            // No session lookup or activity stamp happens here, so this answers even without an
            // active session.
            logger.Info($"{message.Connection}: Shared Topics service GetDeviceTarget()");

            var platformsAndManufacturersResult = await liveViewDataService.GetDeviceTarget();
            var targetResult = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(platformsAndManufacturersResult));

            message.PlatformList = targetResult.PlatformList;
            message.MCList = targetResult.MCList;

            message.SendOkResponse();
        }
        /// <summary>
        /// Gets filtered device information based on filter criteria.
        /// </summary>
        /// <param name="message">The LiveView message containing filter information.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task GetDevicesByFilter(LiveViewMessage message)
        {
            // The session id comes from the message itself, not from the connection lookup used by
            // the details, flags and table handlers.
            var sessionId = GetSessionId(message);
            // The filter is sent as JSON text; a null Filter serializes to the literal "null".
            var serializedFilter = JsonSerializer.Serialize(message.Filter);

            var deviceInfo = await liveViewDataService.GetDevicesByFilter(sessionId, message.PlatformId, message.MCId, serializedFilter);
            // If the service returns the JSON literal null, the list is null and is assigned as
            // is.
            var deviceInfoList = JsonSerializer.Deserialize<List<DeviceInfo>>(deviceInfo);

            message.DeviceInfoList = deviceInfoList;
            message.SendOkResponse();
        }
        /// <summary>
        /// Gets filter information for devices based on platform and MobiControl connection IDs.
        /// </summary>
        /// <param name="message">The LiveView message containing associated IDs.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task GetFilterInfo(LiveViewMessage message)
        {
            var sessionId = GetSessionId(message);

            var filterInfoResult = await liveViewDataService.GetFilterInfo(sessionId, message.PlatformId, message.MCId);
            var filterInfo = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(filterInfoResult));

            message.DeviceGroups = filterInfo.DeviceGroups;
            message.Manufacturers = filterInfo.Manufacturers;

            // Location failures are logged and swallowed, so the reply still goes out with groups
            // and manufacturers but without Locations.
            try
            {
                // The token is generated before waiting on the lock, so token creation does not
                // hold up other requests.
                var helpDeskToken = tokenGenerator.GenerateHelpDeskToken(GetClaimsIdentity(message));
                // One request at a time holds the shared client until its call answers, so no other
                // request's token replaces this one.
                await buildingClientLock.WaitAsync();
                try
                {
                    ((IBasicConnection)buildingClient).Connection.ApplyToken(helpDeskToken);

                    var locations = await buildingClient.GetLocations();
                    message.Locations = locations;
                }
                finally
                {
                    // Releasing in finally frees the slot even when ApplyToken or GetLocations
                    // throws, so later requests are not blocked forever.
                    buildingClientLock.Release();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error while populating locations filter.", ex);
            }

            message.SendOkResponse();
        }
        /// <summary>
        /// Gets MobiControl history data.
        /// </summary>
        /// <param name="message">The LiveView message containing device ID and date ranges.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task GetHistData(LiveViewMessage message)
        {
            // Only request-mode messages are handled; any other mode returns without sending a
            // reply.
            if (message.Mode != "req")
            {
                return;
            }

            // The client is created before the inputs are checked; MCId must be set, since .Value
            // on a null nullable throws InvalidOperationException.
            var client = await mobiControlClientFactory.CreateClient(message.MCId!.Value, GetClaimsIdentity(message));

            var deviceId = message.DeviceId;
            var startDate = message.StartDate;
            var endDate = message.EndDate;

            // Null and empty strings both fail; each check replies with a plain-text error and
            // stops before any location query.
            if (string.IsNullOrEmpty(deviceId))
            {
                message.SendResponse("Unable to get historical location due to invalid deviceId: " + deviceId);
                return;
            }
            if (string.IsNullOrEmpty(startDate))
            {
                message.SendResponse("Unable to get historical location for deviceId: " + deviceId + " due to invalid startDate: " + startDate);
                return;
            }
            if (string.IsNullOrEmpty(endDate))
            {
                message.SendResponse("Unable to get historical location for deviceId: " + deviceId + " due to invalid endDate: " + endDate);
                return;
            }

            // The location query is started without awaiting, so it runs alongside
            // PopulateHistoryDeviceInfo; any exception it raises surfaces at the later await.
            var collectedLocationData = client.GetCollectedLocationData(deviceId, startDate, endDate);
            await PopulateHistoryDeviceInfo(message, deviceId);

            message.HistData = await collectedLocationData;

            message.SendOkResponse();
        }
        /// <summary>
        /// Gets icon hover text for map display.
        /// </summary>
        /// <param name="message">The LiveView message containing icon configuration.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task GetIconHoverText(LiveViewMessage message)
        {
            // Request mode resolves the hover text; any other mode is treated as a reply and is
            // routed back to the session's web socket.
            if (message.Mode == "req")
            {
                // Treated as saved only with a non-zero SessionId and State exactly "saved"; saved
                // sessions never go to LANDANIX.
                var isSavedSession = message.SessionId != 0 && message.State == "saved";

                // Matches placeholders of the form %(...)%, e.g. "Battery %(level)%" matches; a
                // match taking over two seconds throws RegexMatchTimeoutException.
                var regex = new Regex(@"%\([^\)]*\)%", RegexOptions.None, TimeSpan.FromSeconds(2));
                var iconHoverText = await liveViewDataService.GetHoverText(message.IconConfig, message.DeviceId);
                // The fetched text replaces the incoming IconConfig, so both the LANDANIX payload
                // and the direct reply carry it.
                message.IconConfig = iconHoverText;

                // If placeholders remain in a live session, the message is handed to the device's
                // LANDANIX service, and this branch sends no reply itself.
                if (regex.IsMatch(iconHoverText) && !isSavedSession)
                {
                    var landanixService = await GetLandanixServiceForDevice(message.DeviceId);
                    // With no LANDANIX service, the client still gets an ok reply carrying the
                    // text with its placeholders unresolved.
                    if (landanixService.IsNull())
                    {
                        logger.Error($"{message.Connection}: LANDANIX not found");
                        message.SendOkResponse();
                        return;
                    }

                    // The whole message, including the updated IconConfig, is serialized as the
                    // payload passed to Process.
                    var data = message.ToJson();
                    landanixService.Process(data);
                }
                else
                {
                    message.SendOkResponse();
                }
            }
            else
            {
                // The reply is redirected to the web socket of the session with this SessionId, or
                // to null if no such session exists.
                message.Connection = sessionManager.TryGetValue(message.SessionId, out var session) ? session.WebSocket : null;
                message.SendOkResponse();
            }
        }
        /// <summary>
        /// Gets configuration bundle for a LiveView profile.
        /// </summary>
        /// <param name="message">The LiveView message containing profile ID.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task GetLvConfigBundleById(LiveViewMessage message)
        {
            var claims = GetClaimsIdentity(message);
            // The caller's claims must grant "LvViewAccess"; otherwise no data is fetched and an
            // unauthorized reply is sent.
            var securityResult = await CheckPermissions(claims, "LvViewAccess");
            if(securityResult)
            {
                var sessionId = GetSessionId(message);
                logger.Info($"{message.Connection}: LiveView service GetLvConfigBundleById()");

                var lvBundleById = await liveViewDataService.GetBundleById(sessionId, message.ProfileId, 11);
                // The bundle string is parsed the same way as the other service results, and only
                // the profile fields below are copied onto the request.
                var bundleById = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(lvBundleById));

                message.AgentConfig = bundleById.AgentConfig;
                message.McConnectionId = bundleById.McConnectionId;
                message.PlatformId = bundleById.PlatformId;
                message.ProfileName = bundleById.ProfileName;
                message.Filter = bundleById.Filter;
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }
    }
}
