/*
 * Runs a host background loop that asks the room service to update room activity about every five
 * seconds until shutdown, logging failures and carrying on.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.RoomService.Common.Services;

namespace Dratavo.Mellerex.RoomService.Host.Common.BackgroundServices;

internal class RoomActivityService : BackgroundService
{
    private readonly ILogger<RoomActivityService> _logger;
    private readonly IRoomService _roomService;

    #region Settings

    /// <summary>
    /// 5 * 1000 = 5000 ms, the shortest time between the starts of two updates.
    /// </summary>
    private const int RevisionIntervalMs = 5 * 1000;

    #endregion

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
                // The delay and the update run at once, so a cycle lasts the longer of the two.
                // Because WhenAll waits for both, a failing update still waits out the delay and
                // cannot make the loop spin.
                await Task.WhenAll(
                   Task.Delay(RevisionIntervalMs, stoppingToken),
                   _roomService.UpdateRoomsActivity(stoppingToken)
                );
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
