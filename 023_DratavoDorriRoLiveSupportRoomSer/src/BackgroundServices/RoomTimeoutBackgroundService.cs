/*
 * Removes inactive rooms in a loop on the Xds server type only. Each pass asks the data provider
 * for rooms idle past the configured threshold and starts their removal in the background without
 * waiting for it. It then sleeps until the next room is due to expire. The loop and the removal
 * tasks share a list of room IDs, under a lock, so a room that is still being removed is not
 * scheduled again.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;


namespace Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.BackgroundServices;

public class RoomTimeoutBackgroundService : BackgroundService
{
    private ISignalingServerInfoProvider _signalingServerInfoProvider;
    private readonly int _expiryThresholdInMilliseconds;
    private readonly IRoomService _roomService;
    private readonly IRoomDataProvider _dataProvider;
    private readonly ILogger<RoomTimeoutBackgroundService> _logger;

    public RoomTimeoutBackgroundService(
        IRoomService roomService,
        IRoomDataProvider roomDataProvider,
        ILogger<RoomTimeoutBackgroundService> logger,
        ISignalingServerInfoProvider signalingServerInfoProvider,
        IOptions<RoomConfiguration>? roomConfiguration)
    {
        _signalingServerInfoProvider = signalingServerInfoProvider;
        // Minutes become milliseconds, and the default is 15 when options or the setting are
        // missing. For example, 15 minutes gives 15 × 60000 = 900000 ms.
        _expiryThresholdInMilliseconds = (roomConfiguration?.Value?.RoomTimeoutInMin ?? 15) * 60000;
        _roomService = roomService;
        _dataProvider = roomDataProvider;
        _logger = logger;
    }


    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Only the XDS (primary) server runs cleanup, so rooms are not scheduled twice across servers.
        if (_signalingServerInfoProvider.ServerType != SignalingServerType.Xds)
        {
            // On other server types, the hosted service completes at once and never cleans up.
            return;
        }

        // Holds IDs whose removal is still running. The filter below adds them and each removal
        // task's finally block removes them, so both threads lock the list.
        var roomIdsScheduled = new List<Guid>();

        while (!stoppingToken.IsCancellationRequested)
        {
            TimeSpan timeout;

            try
            {
                // The filter claims each ID as a side effect, and ToArray runs it exactly once. A
                // room already in flight is skipped, and a new one is recorded before its task
                // starts.
                var inactiveRooms = (await _dataProvider.GetAllInactiveAsync(_expiryThresholdInMilliseconds, stoppingToken))
                    .Where(room =>
                    {
                        lock (roomIdsScheduled)
                        {
                            if (roomIdsScheduled.Contains(room.Id))
                            {
                                return false;
                            }

                            roomIdsScheduled.Add(room.Id);
                            return true;
                        }
                    })
                    .ToArray();

                if (inactiveRooms.Length > 0)
                {
                    _logger.LogInformation("Cleaning up {Count} inactive room(s)", inactiveRooms.Length);

                    // Removal is fire-and-forget, so the next-expiry query runs without waiting
                    // for slow removals. The token only prevents the outer task from starting
                    // after shutdown.
                    _ = Task.Run(async () =>
                    {
                        var tasks = inactiveRooms.Select(room => Task.Run(async () =>
                        {
                            try
                            {
                                await _roomService.ScheduleRemovalOfInactiveRoom(room.Id);
                            }
                            catch (Exception exception)
                            {
                                _logger.LogError(exception, "An error occurred while removing room {RoomId}", room.Id);
                            }
                            finally
                            {
                                // The ID is freed even after a failure, so a room that is still
                                // inactive is picked up again on a later pass.
                                lock (roomIdsScheduled)
                                {
                                    roomIdsScheduled.Remove(room.Id);
                                }
                            }
                        }));

                        await Task.WhenAll(tasks);
                    }, stoppingToken);
                }

                var nextInactiveDateOfRoom = await _dataProvider.GetNextInactiveAsync(_expiryThresholdInMilliseconds, stoppingToken);

                if (nextInactiveDateOfRoom != null)
                {
                    // The returned time plus the threshold is when that room expires. For example,
                    // 10:00 plus 900000 ms is 10:15, so at 10:05 the wait is 10 minutes.
                    timeout = nextInactiveDateOfRoom.Value.AddMilliseconds(_expiryThresholdInMilliseconds) - DateTime.UtcNow;

                    if (timeout.TotalMilliseconds < 0)
                    {
                        // That room is already overdue, so the loop queries again right away
                        // without any delay.
                        continue;
                    }

                    _logger.LogInformation("Next room cleanup after {Delay} milliseconds", timeout.TotalMilliseconds);
                }
                else
                {
                    // No room is pending, so the loop waits one full threshold before checking
                    // again.
                    timeout = TimeSpan.FromMilliseconds(_expiryThresholdInMilliseconds);
                    _logger.LogInformation("Next room cleanup after {Timeout} milliseconds", _expiryThresholdInMilliseconds);
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation during the queries stops the service.
                break;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "An error occurred while cleaning up inactive rooms");

                // After any other error, the loop retries after one full threshold.
                timeout = TimeSpan.FromMilliseconds(_expiryThresholdInMilliseconds);
                _logger.LogInformation("On Failure: Next room cleanup after {Timeout} milliseconds", _expiryThresholdInMilliseconds);
            }

            try
            {
                // Shutdown interrupts the wait with TaskCanceledException, which ends the loop.
                await Task.Delay(timeout, stoppingToken);
            }
            catch (TaskCanceledException)
            {
                break;
            }
        }
    }
}
