/*
 * Runs a hosted loop that asks the room service to refresh room activity until the host stops,
 * logging any other failure and then retrying.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.BackgroundServices
{
    internal class RoomActivityService : BackgroundService
    {
        /// <summary>
        /// Shortest time between refreshes, in milliseconds.
        /// </summary>
        private const int _INTERVAL_MILLISECONDS = 5000;
        private readonly ILogger<RoomActivityService> _logger;

        private readonly IRoomService _roomService;
        
        public RoomActivityService(ILogger<RoomActivityService> logger, IRoomService roomService)
        {
            _logger = logger;
            _roomService = roomService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // The delay and the update run together, so each pass lasts as long as the
                    // slower of the two. A 2 s update still waits 5 s, while a 7 s update starts
                    // the next pass at once.
                    await Task.WhenAll(
                        Task.Delay(_INTERVAL_MILLISECONDS, stoppingToken),
                        _roomService.UpdateRoomsActivity(stoppingToken));
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Failed to update rooms activity");
                }
            }
        }
    }
}
