/*
 * Handles LiveView protocol requests. Each handler takes a LiveViewMessage, fetches data through
 * _adapter or _maps, unwraps adapter results with LiveViewMessage.HandleXml, copies the needed
 * fields back onto the same message, and replies on it with SendOkResponse or an error response.
 * Org-scoped handlers derive their key with CheckOrgId; the shared-topic bundle calls pass 10 to
 * the adapter, while the configuration bundle list passes 11. GetXtSchema and GetTimeslice rely on
 * the shared _lvSessions store: a schema request registers a session before forwarding to the
 * device, and the later response is routed back by taking that session out again.
 */
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

using Dratavo.MobiControl.Id;

using Dratavo.ValraNix.Framework.RestApi.Adapters.DorriroLv;
using Dratavo.ValraNix.Framework.RestApi.Models;

using Dratavo.Utilities;
using Dratavo.Utilities.Extensions;
using Dratavo.Utilities.Diagnostics;

using Dratavo.Comm;
using Dratavo.Comm.Connections;
using LiveView.Xds.Models;

using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

using Landanix.Contracts;

namespace LiveView.Xds;

// Comm protocol
internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
{
    private async Task GetView(LiveViewMessage message)
    {
        _log.Info($"{message.Connection}: LiveView service GetViewById({message.ViewId})");
        var view = await _adapter.GetViewById(message.ViewId);
        var xById = LiveViewMessage.HandleXml(view);

        // The unwrapped view is copied onto the request message so that the OK reply carries it
        // back on the same connection.
        SetViewProperties(message, xById);
        message.SendOkResponse();
    }
    
    private async Task GetViews(LiveViewMessage message)
    {
        var result = await _adapter.GetViewByViewType(CheckOrgId(message), message.ViewType, message.MCId);

        // A null result from the adapter is reported as unauthorized rather than as not found.
        if (result != null)
        {
            string xById = LiveViewMessage.HandleXml(result);

            SetViewProperties(message, xById);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }
        
    private async Task GetTopics(LiveViewMessage message)
    {
        _log.Info($"{message.Connection}: LiveView service GetTopics()");

        // Only Filter is copied into a fresh message, so the adapter receives JSON holding just
        // the filter, not the whole request.
        var data = new LiveViewMessage { Filter = message.Filter };
        var topics = await _adapter.GetTopics(data.ToJson(), message.PlatformId, message.MCId.Value);
        var xById = LiveViewMessage.HandleXml(topics);
        // The adapter result is parsed as a LiveViewMessage, and only its TopicSet is carried over
        // to the reply.
        var msg = LiveViewMessage.FromJson(xById);
        
        message.TopicSet = msg.TopicSet;
        message.SendOkResponse();
    }

    private async Task GetLvConfigurationBundle(LiveViewMessage message)
    {
        // The access check runs before the org key is resolved, so unauthorized callers never
        // reach the adapter.
        if (await IsAuthorized(GetClaimsIdentity(message), new[] { "LvViewAccess" }))
        {
            Guid key = CheckOrgId(message);

            _log.Info($"{message.Connection}: LiveView service GetLvConfigBundleList()");
            var bundlelist = await _adapter.GetBundleList(key, 11);
            var xList = LiveViewMessage.HandleXml(bundlelist);
            // HandleXml output is wrapped in brackets so that a comma-separated run of objects,
            // such as {"a":1},{"b":2}, deserializes as a two-element array.
            message.BundleList = JsonSerializer.Deserialize<object[]>($"[{xList}]");
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    private async Task GetSharedTopicsBundle(LiveViewMessage message)
    {
        Guid key = CheckOrgId(message);

        _log.Info($"{message.Connection}: Shared Topics service GetBundleById()");
        var configuration = await _adapter.GetBundleById(key, message.BId, 10);
        // The bundle's fields are copied one by one, so any bundle field not listed here is not
        // returned.
        var bundle = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(configuration));
        message.ProfileConfig = bundle.ProfileConfig;
        message.McConnectionId = bundle.McConnectionId;
        message.PlatformId = bundle.PlatformId;
        message.ProfileName = bundle.ProfileName;
        message.Filter = bundle.Filter;
        message.BVer = bundle.BVer;
        message.SendOkResponse();
    }

    private async Task GetSharedTopicsBundleList(LiveViewMessage message)
    {
        Guid key = CheckOrgId(message);

        _log.Info($"{message.Connection}: Shared Topics service GetBundleList()");
        var bundlelist = await _adapter.GetBundleList(key, 10);
        var xList = LiveViewMessage.HandleXml(bundlelist);
        // A bundle is kept only when its profileConfig is an object and its targetType is missing,
        // non-numeric, or neither 5 nor 6. For example, targetType 6 is dropped, 3 is kept, and
        // the string "6" is kept. GetInt32 throws if the number does not fit an int.
        var bundles = JsonSerializer.Deserialize<JsonElement[]>($"[{xList}]")
            .Where(p => p.TryGetProperty("profileConfig", out var config) && config.ValueKind == JsonValueKind.Object &&
                        (!config.TryGetProperty("targetType", out var targetType) || targetType.ValueKind != JsonValueKind.Number ||
                         (targetType.GetInt32() != 6 && targetType.GetInt32() != 5)))
            .ToArray();

        message.BundleList = bundles;
        message.SendOkResponse();
    }

    private async Task GetDefaultTopicInfo(LiveViewMessage message)
    {
        _log.Info($"{message.Connection}: LiveView service GetLVDefaultTopicInfo");
        var info = await _adapter.GetLvDefaultTopicInfo();
        var config = JsonSerializer.Deserialize<DefaultConfig>(info);
        message.TopicList = config.config.TopicList;
        message.SendOkResponse();
    }
                
    private async Task GetXtSchema(LiveViewMessage message)
    {
        // Only the modes "req" and "resp" are handled; any other mode sends no reply.
        if (message.Mode == "req")
        {
            _log.Info($"{message.Connection}: LiveView service GetXtSchema()");

            // The session is created before forwarding so that the device's later "resp" message
            // can be matched back to this connection by SessionId.
            message.SessionId = CreateSession(message);
            var target = await GetLandanixService(message.DeviceId);

            if (target.IsNull())
            {
                _log.Error($"{message.Connection}: LANDANIX not found");
                message.SendResponse($"Device not found");
                return;
            }

            var json = message.ToJson();
            target.Process(json);
        }
        else if (message.Mode == "resp")
        {
            // Removing the session makes a reply single-use, and it retargets the message to the
            // requester's WebSocket. If the session is unknown, Connection becomes null.
            message.Connection = _lvSessions.TryRemove(message.SessionId, out LiveViewSession lvSession) ? lvSession?.WebSocket : null;
            message.SendOkResponse();
        }
    }

    private async Task CheckDeviceOnline(LiveViewMessage message, LiveViewSession session)
    {
        var devices = await _adapter.GetDeviceDetails(message.DeviceId);
        using var doc = JsonDocument.Parse(devices);
        var json = doc.RootElement;
        // GetProperty throws if the device details lack isOnline. Any value other than 1 takes the
        // offline path.
        var isOnline = json.GetProperty("isOnline");

        if (isOnline.GetInt32() == 1)
        {
            ProcessOnlineDevice(message, true);
        }
        else
        {
            await ProcessOfflineDevice(session, message);
        }
    }

    public async Task GetTimeslice(LiveViewMessage message)
    {
        _log.Info($"{message.Connection}: LiveView service GetTimeslice({message.Time})");

        // Sessions are keyed by connection here, so a client with no active session gets an
        // inactive response.
        if (!_lvSessions.TryGetValue(message.Connection, out LiveViewSession session))
        {
            _log.Error($"{message.Connection}: LiveView service error: No active session");
            message.SendInactiveResponse();
            return;
        }

        // A saved session replays stored device data for the requested time. The OK reply goes out
        // before that data is pushed on the session's WebSocket.
        if (session.IsSaved)
        {
            if (!_lvSessions.TryGetSavedSession(session.SessionId, out var savedSession))
            {
                _log.Error($"{message.Connection}: LiveView service error: No saved session data");
                message.SendInactiveResponse();
                return;
            }

            var runData = savedSession.GetDevicesDispTimeSlice(message.Time);
            message.FlagInfo = await _adapter.GetSavedSessionFlags(message.SessionId);
            message.SendOkResponse();
            session.WebSocket.Send(runData);
        }
        else
        {
            // For a live session, LastActivity is refreshed on every timeslice request.
            session.LastActivity = DateTime.Now;
            string status = await _adapter.GetSessionFlags(message.SessionId);
            message.FlagInfo = status;
            message.SendOkResponse();
            ProcessDatabaseSessions(message);
        }
    }

    public async Task GetTowerInfo(LiveViewMessage message)
    {
        // Only "req" mode is answered; other modes send no reply.
        if (message.Mode == "req")
        {
            var tower = await _maps.GetTowerInfoAsync(message.TowerId);
            if (tower == null)
            {
                message.SendResponse("Tower not found");
                return;
            }

            // Tower fields are copied into TowerDetails, with latitude and longitude combined into
            // one LatLng.
            message.TowerInfo = new TowerDetails
            {
                TowerId = tower.TowerId,
                CountryCode = tower.CountryCode,
                NetworkCode = tower.NetworkCode,
                AreaCode = tower.AreaCode,
                RadioType = tower.RadioType,
                CellTowerId = tower.CellTowerId,
                Range = tower.Range,
                LatLng = new LatLng(tower.Latitude, tower.Longitude),
                Carrier = tower.Carrier,
                Country = tower.Country,
                Source = tower.Source
            };

            message.SendOkResponse();
        }
    }
}
