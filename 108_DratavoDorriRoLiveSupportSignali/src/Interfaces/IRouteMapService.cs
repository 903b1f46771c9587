/*
 * Declares the service layer over route maps: add, look up by connection or participant, list all,
 * remove, refresh one connection's entry and delete everything for a server. Adding and removing
 * take updateDb, which is true unless the caller passes false, and most calls take an optional
 * token.
 */
using System;
using System.Threading;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using System.Threading.Tasks;
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface IRouteMapService
{
    Task AddRouteMapAsync(RouteMapModel data, bool updateDb = true, CancellationToken token = default);
    Task<RouteMapModel> GetRouteMapByConnectionIdAsync(Guid connectionId, CancellationToken token = default);
    Task<IEnumerable<RouteMapModel>> GetRouteMapByParticipantIdAsync(Guid participantId,
        CancellationToken token = default);
    Task<IEnumerable<RouteMapModel>> GetAllRouteMapAsync(CancellationToken token = default);

    /// <summary>
    /// participantId is nullable, so a removal can be requested with only the connection id and
    /// server id.
    /// </summary>
    Task RemoveRouteMapAsync(
        Guid connectionId,
        Guid? participantId,
        string serverId, bool updateDb = true,
        CancellationToken token = default);

    Task<RouteMapModel> RefreshRouteMapCache(Guid connectionId);

    /// <summary>
    /// Unlike the other members, takes no cancellation token.
    /// </summary>
    Task DeleteAllByServerId(string serverId);
}
