/*
 * Declares the route map service that sits above storage. It adds, queries and removes route
 * entries, and updateDb chooses whether a change is also written through.
 */
using Dratavo.Mellerex.SignalingService.Common.Model;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface IRouteMapService
{
    Task AddRouteMapAsync(RouteMapModel data, bool updateDb,CancellationToken token = default);
    Task<RouteMapModel> GetRouteMapByConnectionIdAsync(Guid connectionId, CancellationToken token = default);
    Task<IEnumerable<RouteMapModel>> GetRouteMapByParticipantIdAsync(Guid participantId, CancellationToken token = default);
    Task<IEnumerable<RouteMapModel>> GetAllRouteMapAsync(CancellationToken token = default);
    /// <summary>
    /// participantId is nullable, so a route can be removed knowing only its connection and server.
    /// </summary>
    Task RemoveRouteMapAsync(Guid connectionId, Guid? participantId, string serverId, bool updateDb,CancellationToken token = default);
    /// <summary>
    /// Takes only a connection id and returns the refreshed record, with no cancellation token.
    /// </summary>
    Task<RouteMapModel> RefreshRouteMapCache(Guid connectionId);

    Task DeleteAllByServerId(string serverId);
}
