using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi;
using Dratavo.DorriRo.Service.Contracts.Location;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl;
using Landanix.Contracts;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

/// <summary>
/// Names the other pieces use for methods the main file holds under other names, and the few
/// helpers they call that no piece holds.
/// </summary>
internal sealed partial class LiveViewService
{
    // Shared-topic bundle messages go to their handler by type.
    private Task GetXdsApiAsync(LiveViewMessage message) => message.Type switch
    {
        "GetShTopBndLst" => ProcessGetSharedDisplayTopicBundleListMessage(message),
        "GetShTopBnd" => ProcessGetLvTopicBundleMessage(message),
        "DeleteShTopBnd" => DeleteBundle(message),
        "SaveShTopBnd" => SetSharedTopicsBundle(message),
        "GetAppSignature" => FileSignatureExtraction(message),
        _ => ProcessUnsupported(message),
    };

    private Task ProcessFeed(LiveViewMessage message) => Feed(message.SessionId, message.ToJson());

    private Task KeepAlive(LiveViewMessage message)
    {
        if (m_SessionStorage.TryGetValue(message.Connection, out var session))
        {
            session.LastActivity = DateTime.Now;
            message.SendOkResponse();
        }
        else
        {
            message.SendInactiveResponse();
        }

        return Task.CompletedTask;
    }

    private Task ProcessError(LiveViewMessage message)
    {
        m_Logger.Error($"{message.Connection}: LiveView client error: {message.Status}");
        return Task.CompletedTask;
    }

    private Task ProcessUnsupported(LiveViewMessage message)
    {
        message.SendResponse("Unsupported");
        return Task.CompletedTask;
    }

    private Task PassMessageToLandanix(LiveViewMessage message) => Process(message);

    /// <summary>
    /// Sends the message to every connected LANDANIX server.
    /// </summary>
    private Task chan_Send(LiveViewMessage message)
    {
        var json = message.ToJson();
        foreach (var (id, service) in _landanixServices)
        {
            if (ConnectionAlive(service))
            {
                service.Process(json);
            }
            else
            {
                m_Logger.Error($"LiveView service error: LANDANIX {id} not connected");
            }
        }

        return Task.CompletedTask;
    }

    private void BroadcastToXases(LiveViewMessage message) => chan_Send(message);

    private Task ForwardToXds(LiveViewMessage message)
    {
        chan_Send(message);
        message.SendOkResponse();
        return Task.CompletedTask;
    }

    private static void PrepareSession(LiveViewMessage message, string view) => ApplyViewSettings(message, view);
    private static void EncodeView(LiveViewMessage message, string view) => ApplyViewSettings(message, view);
    private static void TransformView(LiveViewMessage message, string view) => ApplyViewSettings(message, view);
    private static void CopyPropertiesToMessage(LiveViewMessage target, LiveViewMessage source) => ApplyViewSettings(target, source);

    // Requests forwarded to a device's LANDANIX server, by the id its reply carries back.
    private readonly ConcurrentDictionary<int, LiveViewSession> _webSocketByConnectionId = new();
    private int _lastRequestId;

    private int GetSession(LiveViewMessage message)
    {
        m_SessionStorage.TryGetValue(message.Connection, out var session);
        var requestId = Interlocked.Increment(ref _lastRequestId);
        _webSocketByConnectionId[requestId] = session;
        return requestId;
    }

    private Task<bool> HasPermissions(ResourceType type, ClaimsIdentity userClaims, LiveViewMessage message) => PermittedForMessage(userClaims, message, type);
    private Task<bool> CheckPermission(ResourceType type, ClaimsIdentity userClaims, LiveViewMessage message) => PermittedForMessage(userClaims, message, type);
    private Task<bool> IsAuthorized(ResourceType type, ClaimsIdentity userClaims, LiveViewMessage message) => PermittedForMessage(userClaims, message, type);
    private Task<bool> IsResourceAccessAllowed(ResourceType type, ClaimsIdentity userClaims, LiveViewMessage message) => PermittedForExistingResource(userClaims, message, type);
    private Task<bool> IsAuthorized(ClaimsIdentity userClaims, params string[] permissions) => m_AccessControlService.IsUserAllowed(userClaims, permissions);
    private Task<bool> ValidateGroupPermission(ClaimsIdentity userClaims, params string[] permissions) => m_AccessControlService.IsUserAllowed(userClaims, permissions);
    private Task<bool> ValidatePermissionsAsync(ClaimsIdentity userClaims, string[] permissions) => m_AccessControlService.IsUserAllowed(userClaims, permissions);

    private static Guid GetUserIdFromClaims(LiveViewMessage message) => GetUserId(message);
    private static Guid GetUserIdFromMessage(LiveViewMessage message) => GetUserId(message);
    private static Guid GetLvConfigUserId(LiveViewMessage message) => GetUserId(message);
    private Guid GetAppInstanceId() => GetHostPublicId();
    private Guid GetCurrentProcessSessionId() => GetHostPublicId();
    private Task<int> GetOfflineLocationBuffer() => GetDefaultSaveSessionWindow();

    private bool IsValidLandanixSession(ILiveViewLandanixService service) => ConnectionAlive(service);
    private Task<ILiveViewLandanixService> GetLandanixServiceForDevice(string deviceId) => TryGetLandanixByDeviceId(deviceId);
    private Task<ILiveViewLandanixService> GetLiveViewLandanixService(string deviceId) => TryGetLandanixByDeviceId(deviceId);
    private Task<ILiveViewLandanixService> GetLiveViewLandanixServiceOrNull(string deviceId) => TryGetLandanixByDeviceId(deviceId);

    private ILiveViewLandanixService GetLandanix(int landanixId)
    {
        if (_landanixServices.TryGetValue(landanixId, out var service))
        {
            return service;
        }

        m_Logger.Error($"GetLandanix(): failed to find LANDANIX server: {landanixId}");
        return null;
    }

    private Task<bool> RemoveSession(IConnection connection) => Close(connection);
    private Task ReleaseSessionResources(LiveViewSession session) => StopSessionAsync(session);
    private Task HandleSavePauseState(LiveViewSession session) => PauseSessionAsync(session);
    private void SendResumedDevices(IConnection connection, IEnumerable<string> payloads) => SendPayloads(connection, payloads);
    private Task FetchAppInformationForSavedScreenshot(LiveViewSavedSession savedSession, LiveViewSession session, LiveViewMessage message) => RestoreSession(message, session, savedSession);
    private Task FetchAppInformationForLiveScreenshot(LiveViewSession session, LiveViewMessage message) => RequestAgentInfo(message, session);
    private void LiveViewClientPositionCoordinator_OnResumeIndoorSession(object sender, int sessionId) => ResumeIndoorSession(sessionId);

    /// <summary>
    /// Forwards the message to LANDANIX for the connection's live session; saved sessions are not
    /// running there.
    /// </summary>
    private void SendConfig(LiveViewMessage message, bool sendResponse)
    {
        if (!m_SessionStorage.TryGetValue(message.Connection, out var session))
        {
            m_Logger.Error($"{message.Connection}: LiveView service error: No active session");
            if (sendResponse)
            {
                message.SendInactiveResponse();
            }
        }
        else if (!session.IsSaved)
        {
            message.SessionId = session.SessionId;
            chan_Send(message);
            if (sendResponse)
            {
                message.SendOkResponse();
            }
        }
    }

    private void PrepareMessage(LiveViewMessage message, bool sendResponse) => SendConfig(message, sendResponse);

    private void SendSessionState(LiveViewMessage message) => SendConfig(message, false);

    private void SendSessionFlagInfo(LiveViewMessage message)
    {
        message.Connection.Send(new LiveViewMessage
                                {
                                    Type = "UpdFlag",
                                    Mode = "notify",
                                    Status = "ok",
                                    SessionId = message.SessionId,
                                    FlagInfo = message.FlagInfo,
                                });
    }

    /// <summary>
    /// Hands the request to the LANDANIX server the device is connected to; its reply comes back as a feed.
    /// </summary>
    private async Task ForwardToDeviceLandanix(LiveViewMessage message)
    {
        var landanixService = await TryGetLandanixByDeviceId(message.DeviceId);
        if (landanixService is null)
        {
            message.SendResponse("Device not found");
            return;
        }

        landanixService.Process(message.ToJson());
    }

    private Task RequestNetworkDevices(LiveViewMessage message) => ForwardToDeviceLandanix(message);
    private Task GetAgentInfoLandanixIndirectly(LiveViewSession session, LiveViewMessage message) => ForwardToDeviceLandanix(message);

    private void SendAgentInfo(LiveViewMessage message, bool sendResponse)
    {
        _ = ForwardToDeviceLandanix(message);
        if (sendResponse)
        {
            message.SendOkResponse();
        }
    }

    private Task AuditHistoricalLocationRequest(LiveViewMessage message, string deviceId, Guid userId)
    {
        m_Logger.Info($"{message.Connection}: user {userId} requested the location history of device {deviceId} ({message.StartDate} - {message.EndDate})");
        return Task.CompletedTask;
    }

    private async Task LoadViewConfig(LiveViewMessage response, string deviceId, Guid userId)
    {
        var details = await m_LiveViewDataProvider.GetDeviceDetails(userId, deviceId);
        response.DeviceInfo = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(details)).DeviceInfo;
    }

    private async Task AddFlagsToSingleDevice(LiveViewMessage message, string deviceId, Guid userId)
    {
        message.FlagInfo = await m_LiveViewDataProvider.GetDeviceFlags(deviceId, DefaultTzOffset, message.SessionId, false);
    }

    /// <summary>
    /// The APK v2/v3 signing-block reader is in LiveViewService.2, which is out of the build, so
    /// the caller falls back to the v1 (JAR) certificate.
    /// </summary>
    private static string GetApkSignatureV3(MemoryStream apkStream) => throw new NotSupportedException("APK v2/v3 signing blocks are not read here");

    /// <summary>
    /// Nothing in the files says which devices a start reply drops, so the reply keeps every
    /// device the data provider returned.
    /// </summary>
    private void FilterMessageDevices(LiveViewMessage message)
    {
    }

    /// <summary>
    /// Default topic info is read per request (GetLVDefTopicInfo); nothing is built ahead.
    /// </summary>
    private void BuildDefTopics()
    {
    }

    /// <summary>
    /// LANDANIX servers are taken on as they connect (OnServerConnected); none are known earlier.
    /// </summary>
    private Task PrepareLandanixLvServices() => Task.CompletedTask;

    /// <summary>
    /// Runs the action for the connection of every live session on this host.
    /// </summary>
    private void Multicast(Action<int, IConnection> action)
    {
        foreach (var session in m_SessionStorage.GetAll())
        {
            action(session.SessionId, session.WebSocket);
        }
    }
}

/// <summary>
/// Data-provider calls in the forms the service pieces make them: bundles by resource type, flags
/// with the service's default time-zone offset.
/// </summary>
internal static class LiveViewDataProviderExtensions
{
    private const int DefaultTzOffset = 60;

    // Bundle type ids the provider's queries take: 10 shared topics, 11 live-view configuration,
    // 12 agent permissions.
    private static int BundleTypeId(ResourceType type) => type switch
    {
        ResourceType.AgentPermissions or ResourceType.AgentPermissionsConfigBundle or ResourceType.LiveViewAgentPermissionConfiguration => 12,
        ResourceType.LiveViewConfiguration or ResourceType.LvConfigBundle => 11,
        _ => 10,
    };

    public static Task<object> SetBundle(this ILiveViewDataProvider provider, string bundle, ResourceType type) => provider.SetBundle(bundle, BundleTypeId(type));
    public static Task<string> GetBundleById(this ILiveViewDataProvider provider, Guid userId, int? bundleId, ResourceType type) => provider.GetBundleById(userId, bundleId, BundleTypeId(type));
    public static Task DeleteBundle(this ILiveViewDataProvider provider, int? bundleId, ResourceType type) => provider.DeleteBundle(bundleId, BundleTypeId(type));
    public static Task<string> GetSessionFlags(this ILiveViewDataProvider provider, int sessionId) => provider.GetSessionFlags(sessionId, DefaultTzOffset);
    public static Task<string> GetSavedSessionFlags(this ILiveViewDataProvider provider, int savedSessionId) => provider.GetSavedSessionFlags(savedSessionId, DefaultTzOffset);
}
