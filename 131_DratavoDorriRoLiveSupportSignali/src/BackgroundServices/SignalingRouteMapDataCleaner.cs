/*
 * When the host starts, this reads the server id of this instance from the info provider. It then
 * asks the route-map service to delete every routing entry stored under that id, and finishes.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.BackgroundServices
{
    /// <summary>
    /// Deletes all signaling route mappings for the local server when the service starts.
    /// </summary>
    public class SignalingRouteMapDataCleaner : BackgroundService
    {
        private readonly IRouteMapService _routeMapService;
        private readonly ISignalingServerInfoProvider _signalingServerIdProvider;

        public SignalingRouteMapDataCleaner(
            IRouteMapService routeMapService,
            ISignalingServerInfoProvider signalingServerIdProvider)
        {
            _routeMapService = routeMapService;
            _signalingServerIdProvider = signalingServerIdProvider;
        }

        /// <summary>
        /// This runs once per host start, with no loop, so the background task completes after the
        /// single delete and removes nothing later.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The id must belong to this instance only, since every route entry stored under it is
            // deleted.
            var serverId = _signalingServerIdProvider.GetServerId();
            await _routeMapService.DeleteAllByServerId(serverId);
        }
    }
}
