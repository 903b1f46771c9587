/*
 * Forwards processed device positions to the Live View sessions that watch the device. Handle
 * builds a LiveViewIndoorPosition through GetPositionUpdate, asks the session provider for the
 * device's opened sessions, and keeps those scoped to any floor, the device's current floor or its
 * previous floor. It then calls SendUpdate once per client with that client's session ids, running
 * the calls concurrently. SendUpdate resolves the client's ILiveViewIndoorService from the channel
 * manager, retries with the client id returned by CleanupSessions when no service is found, and
 * cleans up the sessions the client reports as unknown.
 */
using Microsoft.Extensions.Logging;

using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;
using Dratavo.DorriRo.LocationService.Framework.Geometry;
using Dratavo.DorriRo.LocationService.Hosting.Server.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.LiveView;

internal class LiveViewEventHandler : IEventHandler<DeviceProcessedEvent>
{
    private readonly ILiveViewSessionProvider _sessionProvider;
    private readonly IServerChannelManager _channelManager;
    private readonly ILogger<LiveViewEventHandler> _logger;

    public LiveViewEventHandler(ILiveViewSessionProvider sessionProvider, IServerChannelManager channelManager, ILogger<LiveViewEventHandler> logger)
    {
        _sessionProvider = sessionProvider;
        _channelManager = channelManager;
        _logger = logger;
    }

    public async Task Handle(DeviceProcessedEvent eventToHandle, CancellationToken cancellationToken)
    {
        LiveViewIndoorPosition? indoorPosition = GetPositionUpdate(eventToHandle);
        // Null comes back when the device has no McDeviceId, or when it is not off-premise and has
        // no GPS coordinate; nothing is sent then.
        if (indoorPosition == null)
        {
            return;
        }

        IList<LiveViewSessionData> sessions = _sessionProvider.GetOpenedSessions(indoorPosition.McDeviceId);
        _logger.LogDebug("{SessionCount} opened Live View sessions for the {McDeviceId} device", sessions.Count, indoorPosition.McDeviceId);

        // A session whose FloorId is Guid.Empty matches every floor. Matching the previous floor
        // too means a device moving from floor A to floor B updates sessions on A, sessions on B
        // and unscoped sessions.
        IEnumerable<LiveViewSessionData> applicableSessions = sessions.Where (s => s.FloorId == Guid.Empty
                                                                                   || s.FloorId == eventToHandle.Device.InternalFloorId
                                                                                   || s.FloorId == eventToHandle.PreviousPosition?.InternalFloorId);

        // Grouping by ClientId sends one update per client that carries all of that client's
        // session ids, and Task.WhenAll waits for every client's send.
        await Task.WhenAll(applicableSessions.GroupBy(s => s.ClientId)
            .Select(g => SendUpdate(g.Key, g.Select(c => c.SessionId).ToArray(), indoorPosition)));
    }

    private LiveViewIndoorPosition? GetPositionUpdate(DeviceProcessedEvent eventToHandle)
    {
        var mcDeviceId = eventToHandle.Device.McDeviceId;
        if (mcDeviceId == null)
        {
            _logger.LogDebug("Can't send indoor position update since McDeviceId is not available.");
            return null;
        }

        var position = eventToHandle.Device.Position;
        // Off-premise transitions pass without a GPS fix; their latitude and longitude then
        // default to 0 and the on-premise flag below is false.
        if (eventToHandle.DeviceTransitionType != DeviceTransitionType.OffPremise && 
            (position.GeoCoordinate == null || position.GeoCoordinate == GpsCoordinate.None))
        {
            _logger.LogWarning("GPS is not set for device {DeviceId}", mcDeviceId);
            return null;
        }

        var indoorPosition = new LiveViewIndoorPosition(
            mcDeviceId,
            position.TimedPosition.DateTime,
            position.GeoCoordinate?.Latitude ?? 0d,
            position.GeoCoordinate?.Longitude ?? 0d,
            eventToHandle.DeviceTransitionType != DeviceTransitionType.OffPremise,
            eventToHandle.Device.DeviceId, eventToHandle.Device.McConnectionId, eventToHandle.Device.InternalFloorId, eventToHandle.Device.DataProviderType);
        return indoorPosition;
    }

    private async Task SendUpdate(LocationServiceClientId clientId, IList<int> sessionIds, LiveViewIndoorPosition position)
    {
        try
        {
            // A null service is treated as a lost connection to that client.
            ILiveViewIndoorService? liveViewService = _channelManager.GetService<ILiveViewIndoorService>(clientId);
            if (liveViewService == null)
            {
                _logger.LogDebug("Connection with '{ClientId}' was lost '{Host}', cleaning up sessions", clientId, clientId.HostingServerType);

                // The returned id is an alternate client to retry with; null means there is none
                // and the update is dropped for these sessions.
                var newClientId = _sessionProvider.CleanupSessions(position.McDeviceId, clientId, sessionIds);
                if (newClientId == null)
                {
                    _logger.LogDebug("No alternate connection found for '{ClientId}' on '{Host}', can't send indoor position updates", clientId, clientId.HostingServerType);
                    return;
                }

                _logger.LogDebug("Alternate connection found with '{ClientId}'", newClientId);
                // Reassigned so the stale-session cleanup and the error log below name the client
                // that was actually sent the update.
                clientId = newClientId;

                liveViewService = _channelManager.GetService<ILiveViewIndoorService>(newClientId);
                if (liveViewService == null)
                {
                    _logger.LogDebug("Alternate connection with '{ClientId}' was lost, can't send indoor position update.", newClientId);
                    return;
                }
            }

            // ProcessUpdate returns the session ids the client does not recognise, and these are
            // passed to CleanupSessions for the device and this client.
            var unknownSessions = await liveViewService.ProcessUpdate(new LiveViewPositionUpdate(sessionIds, position));
            if (unknownSessions.Any())
            {
                _logger.LogDebug("Cleaning stale sessions {SessionIds} for client {ClientId} while processing {McDeviceId}", unknownSessions, clientId, position.McDeviceId);
                _sessionProvider.CleanupSessions(position.McDeviceId, clientId, unknownSessions);
            }
        }
        catch (Exception e)
        {
            // The exception is logged and not rethrown, so one failing client does not fault the
            // Task.WhenAll in Handle.
            _logger.LogError(e, "Error while sending indoor position update to '{ClientId}' client.", clientId);
        }
    }
}
