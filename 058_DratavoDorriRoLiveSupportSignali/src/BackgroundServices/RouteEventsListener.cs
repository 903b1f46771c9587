/*
 * Keeps this server's in-memory route map in step with route additions and removals that arrive as
 * MediatR notifications. Each event carries a connection, participant and server id, which are
 * passed to the route map service with store writes turned off.
 */
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Host.Common.BackgroundServices
{
    public class RouteEventsListener : 
        INotificationHandler<RouteAddedEvent>,
        INotificationHandler<RouteRemovedEvent>
    {
        private readonly IRouteMapService routeMapService;

        public RouteEventsListener(IRouteMapService routeMapService)
        {
            this.routeMapService = routeMapService;
        }
        public async Task Handle(RouteAddedEvent routeAddedEvent, CancellationToken cancellationToken)
        {
            // The event's Cid, Pid and Sid fill ConnectionId, ParticipantId and ServerId. Removal
            // passes the same three values as named arguments, so an add event and a remove event
            // with matching ids refer to the same route.
            var routeMapModel = new RouteMapModel
            {
                ConnectionId = routeAddedEvent.Cid,
                ParticipantId = routeAddedEvent.Pid,
                ServerId = routeAddedEvent.Sid
            };
            // updateDb is false: the peer that published the event has already written the store.
            await routeMapService.AddRouteMapAsync(routeMapModel, updateDb: false, cancellationToken);
        }

        public async Task Handle(RouteRemovedEvent routeRemovedEvent, CancellationToken cancellationToken)
        {
            // Removal uses the same three ids as addition and also leaves the store untouched.
            await routeMapService.RemoveRouteMapAsync(connectionId: routeRemovedEvent.Cid, participantId: routeRemovedEvent.Pid, serverId: routeRemovedEvent.Sid, updateDb: false, cancellationToken);
        }
    }
}
