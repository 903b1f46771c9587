/*
 * Declares persistent storage for route map entries carried by RouteMapModel. Entries are upserted
 * with a flag that marks devices and looked up by cid or pid. They are deleted one at a time by
 * connection id and server id, or all at once by server id. Every call takes a CancellationToken.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface IRouteDataProvider
{
    Task UpsertAsync(RouteMapModel routeMapData,bool isDevice, CancellationToken cancellationToken);
    Task DeleteAsync(Guid connectionId, string serverId, CancellationToken cancellationToken);
    Task<IEnumerable<RouteMapModel>> GetDataAsync(RouteMapModel routeMapData, CancellationToken cancellationToken);
    
    Task<List<RouteMapModel>> GetByCidAsync(Guid cid, CancellationToken cancellationToken);
    /// <summary>
    /// The device lookup by pid returns a single RouteMapModel, while the user lookup returns a
    /// List.
    /// </summary>
    Task<RouteMapModel> GetDeviceByPidAsync(Guid pid, CancellationToken cancellationToken);
    Task<List<RouteMapModel>> GetUserByPidAsync(Guid pid, CancellationToken cancellationToken);

    /// <summary>
    /// Returns an int from the batch delete for the given server id.
    /// </summary>
    Task<int> BatchDeleteByServerIdAsync(string serverId, CancellationToken cancellationToken);
}
