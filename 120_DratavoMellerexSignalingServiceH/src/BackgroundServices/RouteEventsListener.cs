/*
 * Copies route changes announced by other services into the local route map. A route-added
 * notification is turned into a RouteMapModel from its connection, participant and server ids and
 * stored. A route-removed notification deletes the entry that matches the same three ids.
 */
using MediatR;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;

namespace Dratavo.Mellerex.SignalingService.Host.Common.BackgroundServices;

public class RouteEventsListener : INotificationHandler<RouteAddedEvent>, INotificationHandler<RouteRemovedEvent>
{
    private readonly IRouteMapService _routeMapService;

    public RouteEventsListener(IRouteMapService routeMapService) => _routeMapService = routeMapService;

    public async Task Handle(RouteAddedEvent routeAddedEvent, CancellationToken cancellationToken)
    {
        var routeMap = new RouteMapModel
        {
            ConnectionId = routeAddedEvent.cid,
            ParticipantId = routeAddedEvent.pid,
            ServerId = routeAddedEvent.sid
        };

        // The cancellation token from MediatR is passed on, so cancelling the publish also cancels
        // the store call.
        await _routeMapService.AddRouteMapAsync(routeMap, false, cancellationToken);
    }

    public async Task Handle(RouteRemovedEvent routeRemovedEvent, CancellationToken cancellationToken) =>
        await _routeMapService.RemoveRouteMapAsync(routeRemovedEvent.cid, routeRemovedEvent.pid, routeRemovedEvent.sid, false, cancellationToken);
}
