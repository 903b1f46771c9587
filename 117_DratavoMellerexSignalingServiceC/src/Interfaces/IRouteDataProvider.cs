/*
 * Declares storage for route map records that tie connections to servers. It covers upsert,
 * deletion by connection and server, lookups by connection or participant id, and bulk removal of
 * one server's records.
 */
using Dratavo.Mellerex.SignalingService.Common.Model;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface IRouteDataProvider
{
    /// <summary>
    /// isDevice is passed next to the model, so the same record shape is stored for both device and
    /// user routes.
    /// </summary>
    Task UpsertAsync(RouteMapModel routeMapData, bool isDevice, CancellationToken cancellationToken);
    Task DeleteAsync(Guid connectionId, string serverId, CancellationToken cancellationToken);
    Task<IEnumerable<RouteMapModel>> GetDataAsync(RouteMapModel routeMapData, CancellationToken cancellationToken);
    Task<List<RouteMapModel>> GetByCidAsync(Guid cid, CancellationToken cancellationToken);
    /// <summary>
    /// A device lookup returns a single record, while GetUserByPidAsync returns a list for the same
    /// kind of id.
    /// </summary>
    Task<RouteMapModel> GetDeviceByPidAsync(Guid pid, CancellationToken cancellationToken);
    Task<List<RouteMapModel>> GetUserByPidAsync(Guid pid, CancellationToken cancellationToken);
    /// <summary>
    /// The result is the number of records removed for serverId.
    /// </summary>
    Task<int> BatchDeleteByServerIdAsync(string serverId, CancellationToken cancellationToken);
}
