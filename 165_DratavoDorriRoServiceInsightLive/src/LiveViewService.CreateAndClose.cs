using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Nodes;

using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;

using Dratavo.Comm;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

using Landanix.Contracts;

using static Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi.ParsedQueryKind;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

/// <summary>
/// LiveView service is responsible for showing the real time
/// devices which are connected with XDS
/// </summary>
internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
{
    /// <summary>
    /// Creates a live view session.
    /// </summary>
    /// <param name="query">Filter condition.</param>
    /// <param name="user">Current session user.</param>
    /// <param name="azureToken">The Azure token.</param>
    /// <param name="waitingTimes">The waiting times in seconds for the LANDANIX and XDS responses.</param>
    /// <param name="includeOffline">Include Offline devices</param>
    /// <returns>JSON Live View result.</returns>
    [SuppressMessage("Async", "AsyncUsage.CSharp.Async.AsyncMethodNameRule:AsyncMethodNameRule", Justification = "false-positive")]
    public async Task<string> CreateLiveViewSession(string query, IPrincipal user, string? azureToken, Dictionary<string, int>? waitingTimes, bool includeOffline)
    {
        ArgumentNullException.ThrowIfNull(query);

        m_Logger.InfoFormat($"LiveView API query: {query}");

        var currentUserId = ((ClaimsIdentity?)user?.Identity)?.GetClaimValue("UserId", false);

        var apiQuery = _IApiQueryParser.Parse(query);

        var parsed = await _IApiRequestBuilder.BuildAsync(apiQuery, azureToken);
        // Topic-metadata queries return straight away. No session is stored, no LANDANIX is contacted
        // and no timeout applies.
        if (parsed.Kind == TopicMetadata)
        {
            // new Guid throws if the claim is missing or is not a valid GUID.
            var decodedTopics = m_LiveViewDataProvider.StartApiSessionForTopics(string.Join(",", parsed.TopicFields!), string.Join<int>(",", parsed.TopicIds!), new Guid(currentUserId!));
            return LiveViewMessage.HandleXml(await decodedTopics);

        }
        object payload = parsed.BuildFilterPayload();
        var filterJson = JsonSerializer.Serialize(payload);
        if (parsed.Kind == CountDevices)
        {
            return JsonSerializer.Serialize(new { result = await m_LiveViewDataProvider.CountDevices(filterJson, new Guid(currentUserId!)) });
        }

        var viewMessage = new LiveViewMessage
        {
            Type = "Start",
            Mode = "req",
            Status = "ok",
            State = "live",
            ViewId = -1,
            ViewVersion = -1,
            Time = (int)(waitingTimes != null ? waitingTimes["LANDANIX_wait"] * 1000 : _liveViewApiSettings.ApiTimeout.TotalMilliseconds),
            ViewName = "LV API Call",
            ViewType = 10,
            TopicList = parsed.Topics,
            Filter = payload
        };

        // Every path below this point needs a user id; an absent "UserId" claim fails here with
        // InvalidOperationException before any session is created or stored.
        var (sessionId, offlineDevices) = await m_LiveViewDataProvider.StartApiSession(filterJson, new Guid(currentUserId ?? throw new InvalidOperationException()), m_HostProvider.CurrentHost.HostPublicId, includeOffline);
        var session = new LiveViewSession(sessionId);
        m_SessionStorage.StoreSession(session);

        viewMessage.SessionId = sessionId;
        if (includeOffline)
        {
            session.AddOffLineDevices(offlineDevices);
        }
        m_Logger.InfoFormat($"LiveView API session {sessionId} starts");

        var landanixCount = 0;
        foreach (var operatorConnection in _landanixServices)
        {
            try
            {
                // A disconnected LANDANIX is skipped and not counted, so it does not hold up the wait
                // below.
                if (!IsValidLandanixSession(operatorConnection.Value))
                {
                    m_Logger.Error($"LiveView service error: LANDANIX {operatorConnection.Key} not connected");
                    continue;
                }

                operatorConnection.Value.Process(viewMessage.ToJson());
                landanixCount++;
            }
            catch (IOException ex)
            {
                m_Logger.Error($"LiveView service error: LANDANIX {operatorConnection.Key} error");
                m_Logger.Error(ex);
            }
        }

        // This only counts the LANDANIX connections the start message actually reached, so the session
        // waits for replies from those alone. If it is zero, the outcome depends on how the
        // session treats zero expected responses.
        session.SetExpectedResponses(landanixCount);

        string result;
        try
        {
            // The XDS wait defaults to the API timeout plus 10 seconds, so it outlasts the LANDANIX
            // wait in the message. With waitingTimes given, "XDS_wait" must be present or the
            // indexer throws KeyNotFoundException; {"XDS_wait": 5} gives 5000 ms.
            var sleepInterval = (int)(waitingTimes != null ? waitingTimes["XDS_wait"] * 1000 : (_liveViewApiSettings.ApiTimeout.Add(TimeSpan.FromSeconds(10))).TotalMilliseconds);
            // Whichever finishes first wins: the completed ApiTask when all expected LANDANIX responses
            // arrive, otherwise the delay. On timeout, Report() returns whatever partial result
            // the session has gathered so far.
            if (await Task.WhenAny(session.ApiTask, Task.Delay(sleepInterval)) == session.ApiTask)
            {
                result = await session.ApiTask;
            }
            else
            {
                m_Logger.Error($"LiveView API session {sessionId} timed out.");
                result = session.Report();
            }
        }
        finally
        {
            // This runs on success, timeout or exception, so the collection side of the session is
            // always ended before the result is post-processed.
            CloseInSession(sessionId);
        }

        // refresh the device's status with real-time information
        if (parsed.IncludeOnlineStatus)
        {
            var updatedPayload = JsonNode.Parse(result)?.AsObject();
            var devLst = updatedPayload?["devLst"]?.AsArray();

            if (devLst is not null)
            {
                foreach (dynamic? device in devLst)
                {
                    // Devices that already report a status keep it. Only devices with no devStatus
                    // are marked 1.
                    if (!device.ContainsKey("devStatus"))
                    {
                        device["devStatus"] = 1;
                    }
                }
                // The whole object is written back, so the result keeps its wrapping object and
                // address resolution below still finds "devLst".
                result = devLst.Root.ToJsonString();
            }
        }

        if (parsed.IncludeLocaddr == true)
        {
            result = await _locToAddressService.AddAddressesAsync(result, azureToken);
        }

        return result;
    }

    /// <summary>
    /// Updates the geo address of the device in the message.
    /// </summary>
    /// <param name="userId">User identifier.</param>
    /// <param name="deviceId">Device identifier.</param>
    /// <param name="message">Message.</param>
    /// <returns>Task.</returns>
    public async Task UpdateGeoAddressByDeviceId(Guid userId, string deviceId, LiveViewMessage message)
    {
        var deviceDetailsTask = m_LiveViewDataProvider.GetDeviceDetails(userId, deviceId);
        var deviceInfo = JsonNode.Parse(await deviceDetailsTask)?.AsObject();

        var offlineDeviceInfo = JsonNode.Parse(await m_LiveViewDataProvider.GetOfflineDeviceInfo(userId, deviceId))?.AsObject();
        message.DeviceInfo = await LiveViewClientPositionCoordinator.ProcessDeviceDetails(offlineDeviceInfo, deviceInfo);
    }

    /// <summary>
    /// Called when close the connection.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <returns>True/ false.</returns>
    public async Task<bool> Close(IConnection connection)
    {
        // Only a connection that still owns a session is closed. A second Close for the same
        // connection returns false without broadcasting again.
        if (m_SessionStorage.TryRemove(connection, out LiveViewSession? session))
        {
            var stopMsg = new LiveViewMessage() {
                Type = "Stop",
                Mode = "notify",
                SessionId = session.SessionId
            };
            BroadcastToXases(stopMsg);
            // LANDANIX servers are told to stop before the session is closed in the database.
            await ReleaseSessionResources(session);

            try
            {
                await m_LiveViewDataProvider.CloseSession(session.SessionId);
                m_Logger.Info($"{connection}: LiveView session {session.SessionId} closed.");
            }
            catch (SqlException e)
            {
                m_Logger.Error($"{connection}: LiveView: Error closing session.");
                m_Logger.Error(e);
            }
            m_Logger.Info($"{connection}: LiveView session closed");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called when needs to close the LiveView session realtime.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <returns>Task.</returns>
    public async Task CloseInSession(int sessionId)
    {
        // The store entry may already be gone; the Stop broadcast and the database close happen
        // regardless.
        m_SessionStorage.TryRemove(sessionId, out _);

        var stopMsg = new LiveViewMessage() {
            Type = "Stop",
            Mode = "notify",
            SessionId = sessionId
        };
        BroadcastToXases(stopMsg);

        try
        {
            await m_LiveViewDataProvider.CloseSession(sessionId);
            m_Logger.Info($"LiveView API session {sessionId} closed.");
        }
        catch (SqlException e)
        {
            m_Logger.Error("LiveView API session: Error closing session.");
            m_Logger.Error(e);
        }
    }
}
