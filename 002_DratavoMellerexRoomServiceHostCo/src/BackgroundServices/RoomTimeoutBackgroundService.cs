/*
 * Runs a polling loop that finds inactive rooms and schedules their removal, but only when the
 * signaling server type is None. Each pass asks the data provider for rooms past the timeout and
 * skips any whose removal is already in flight. It hands the rest to a fire-and-forget batch of
 * concurrent removal tasks. It then sleeps until the next room would cross the timeout, or for one
 * full timeout if none is pending. The in-flight id list is shared between the loop and the
 * removal tasks, so every access to it is locked.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.RoomService.Common.Configurations;
using Dratavo.Mellerex.RoomService.Common.Services;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.Chat.InterServerMessaging;

namespace Dratavo.Mellerex.RoomService.Host.Common.BackgroundServices;

public class RoomTimeoutBackgroundService : BackgroundService
{
    private readonly ISignalingServerInfoProvider _signalingServerInfoProvider;
    private readonly int _timeToWaitPerCheck;
    private readonly IRoomService _roomService;
    private readonly IRoomDataProvider _roomDataProvider;
    private readonly ILogger<RoomTimeoutBackgroundService> _logger;

    public RoomTimeoutBackgroundService(IRoomService roomService,
        IRoomDataProvider roomDataProvider,
        ILogger<RoomTimeoutBackgroundService> logger,
        ISignalingServerInfoProvider signalingServerInfoProvider,
        IOptions<RoomConfiguration> roomConfiguration)
    {
        _signalingServerInfoProvider = signalingServerInfoProvider;
        // A missing option or options object falls back to 15 minutes, which converts to 15 * 60 *
        // 1000 = 900,000 ms.
        var mins = roomConfiguration?.Value?.RoomTimeoutInMin ?? 15;
        // The same millisecond value serves as both the inactivity threshold sent to the data
        // provider and the fallback sleep between passes.
        _timeToWaitPerCheck = mins * 60 * 1000;
        _roomService = roomService;
        _roomDataProvider = roomDataProvider;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // For any other server type the service ends at once and never polls.
        if (_signalingServerInfoProvider.ServerType != SignalingServerType.None)
        {
            return;
        }

        // Holds ids of rooms whose removal task is still running, so a slow removal is not
        // scheduled a second time by a later pass.
        var roomIdsScheduled = new List<Guid>();
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // The filter runs on the loop's thread while removal tasks may be changing the
                // list, hence the lock.
                var inactiveRooms = (await _roomDataProvider.GetAllInactiveAsync(_timeToWaitPerCheck, stoppingToken))
                    .Where(room =>
                    {
                        lock (roomIdsScheduled)
                        {
                            return !roomIdsScheduled.Contains(room.Id);
                        }
                    })
                    .ToArray();

                if (inactiveRooms.Length != 0)
                {
                    _logger.LogInformation("Cleaning up {Count} inactive room(s)", inactiveRooms.Length);
                    // Not awaited, so the loop goes on computing its next wake-up while removals
                    // run; the token only affects whether the outer task starts.
                    _ = Task.Run(async () =>
                    {
                        await Task.WhenAll(inactiveRooms.Select(room => Task.Run(async () =>
                        {
                            try
                            {
                                // The id is added inside each task, just before its removal call.
                                lock (roomIdsScheduled)
                                {
                                    roomIdsScheduled.Add(room.Id);
                                }

                                await _roomService.ScheduleRemovalOfInactiveRoom(room.Id);
                            }
                            catch (Exception ex)
                            {
                                // A failed removal is logged per room and does not stop the other
                                // rooms in the batch.
                                _logger.LogError(ex, "An error occurred while removing room {RoomId}", room.Id);
                            }
                            finally
                            {
                                // Clearing the id in finally lets a room that is still inactive be
                                // picked up again on a later pass, even after a failure.
                                lock (roomIdsScheduled)
                                {
                                    roomIdsScheduled.Remove(room.Id);
                                }
                            }
                        })));
                    }, stoppingToken);
                }

                var nextInactiveRoom = await _roomDataProvider.GetNextInactiveAsync(_timeToWaitPerCheck, stoppingToken);

                if (nextInactiveRoom.HasValue)
                {
                    // Example: with a 15-minute timeout and a last-activity time 5 minutes ago,
                    // the room becomes due in 10 minutes, so the loop waits 10 minutes.
                    var timeToRetrieveNextInactiveRoom =
                        nextInactiveRoom.Value.AddMilliseconds(_timeToWaitPerCheck) -
                        DateTime.UtcNow;
                    // A negative wait means the room is already due, so the loop polls again at
                    // once without sleeping.
                    if (timeToRetrieveNextInactiveRoom.TotalMilliseconds < 0)
                    {
                        continue;
                    }

                    _logger.LogInformation("Next room cleanup after {Delay} milliseconds",
                        timeToRetrieveNextInactiveRoom.TotalMilliseconds);
                    await Task.Delay(timeToRetrieveNextInactiveRoom, stoppingToken);
                    continue;
                }

                _logger.LogInformation("Next room cleanup after {Timeout} milliseconds", _timeToWaitPerCheck);
                // No room is close to the threshold, so the loop waits one full timeout before
                // checking again.
                await Task.Delay(_timeToWaitPerCheck, stoppingToken);
            }
            catch (TaskCanceledException)
            {
                // Intentionally ignored.
            }
            catch (Exception ex)
            {
                // Any other failure is logged, and the loop waits one full timeout before
                // retrying.
                _logger.LogError(ex, "An error occurred while cleaning up inactive rooms");
                _logger.LogInformation("On Failure: Next room cleanup after {Timeout} milliseconds",
                    _timeToWaitPerCheck);
                await Task.Delay(_timeToWaitPerCheck, stoppingToken);
            }
        }
    }
}
