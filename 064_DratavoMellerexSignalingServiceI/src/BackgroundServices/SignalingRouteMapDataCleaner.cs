/*
 * On host start, deletes every route map entry stored under this server's id, once, and then the
 * background task completes.
 */
using Microsoft.Extensions.Hosting;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Implementation.BackgroundServices
{
    public class SignalingRouteMapDataCleaner : BackgroundService
    {
        private readonly IRouteMapService _routeMapService;
        private readonly ISignalingServerInfoProvider _signalingServerIdProvider;

        public SignalingRouteMapDataCleaner(IRouteMapService routeMapService, ISignalingServerInfoProvider signalingServerIdProvider)
        {
            _routeMapService = routeMapService;
            _signalingServerIdProvider = signalingServerIdProvider;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The id comes from the server info provider, so only entries belonging to this
            // instance are removed, not those of other servers.
            var serverId = _signalingServerIdProvider.GetServerId();
            await _routeMapService.DeleteAllByServerId(serverId);
        }
    }
}
