/*
 * Entry point for find requests coming from the server. Profile changes, find starts and feed
 * requests are forwarded to MonitorController. Track commands are routed to replies sent through
 * ISender, lost-device actions or Bluetooth LE advertising. Advertising started by a background
 * track stops itself through a one-shot timer. A stop-track command, or that timer, ends it; the
 * _bleTimer field is shared between those two paths.
 */
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.FindMessages;
using Application.Features.FMD.FindMessages.MessageHandlers.ResponseHandlers;
using Application.Features.FMD.Interfaces;
using Application.Features.FMD.Models;

namespace Application.Features.FMD.Controllers;

public class FindController
{
    private readonly ILogger<FindController> _logger;
    private readonly ISender _sender;
    private readonly IBluetoothLEAdvertiser _bluetoothLEAdvertiser;
    private readonly IActionDispatcher _actionDispatcher;
    private readonly MonitorController _monitorController;
    /// <summary>
    /// Holds the pending auto-stop for the current advertising session, or null when none is
    /// pending.
    /// </summary>
    private Timer? _bleTimer;

    public FindController(ILogger<FindController> logger, ISender sender, IBluetoothLEAdvertiser bluetoothLEAdvertiser, IActionDispatcher actionDispatcher, MonitorController monitorController)
    {
        _logger = logger;
        _sender = sender;
        _bluetoothLEAdvertiser = bluetoothLEAdvertiser;
        _actionDispatcher = actionDispatcher;
        _monitorController = monitorController;
    }
    public void SetDefaultProfile()
    {
        _monitorController.OnDefaultProfile();
    }
    public void UpdateProfile()
    {
        _monitorController.OnProfileUpdation();
    }
    /// <summary>
    /// The Command arrives as an int and is compared against DeviceTrackAction values. Unknown
    /// values are only logged at debug level.
    /// </summary>
    internal async Task HandleTrackStartRequest(TrkStartReq request, CancellationToken token)
    {
        switch (request.Command)
        {
            case (int)DeviceTrackAction.Ping:
                await _sender.Send(new FindDeviceInfoResponse(request), token);
                break;
            case (int)DeviceTrackAction.BackgroundTrack:
                await StartBleAdvertising(request.BleAutoOff);
                break;
            // Every lost-device action is stopped through the dispatcher before advertising is
            // stopped. Errors from the advertising stop are logged inside StopBleAdvertising, not
            // thrown here.
            case (int)DeviceTrackAction.StopTrack:
                _actionDispatcher.ProcessCommand(LostDeviceAction.StopAll);
                await StopBleAdvertising();
                break;
            case (int)DeviceTrackAction.LocationRefresh:
                await _sender.Send(new FindDeviceLocationRefreshResponse(request), token);
                break;
            default:
                _logger.LogDebug("Invalid command received from server : {Command}", request.Command);
                break;
        }
    }
    internal void HandleDeviceActions(DeviceAction action)
    {
        // The numeric ActionConfig is cast straight to LostDeviceAction with no range check, so
        // any int reaches the dispatcher as-is.
        LostDeviceAction lostDeviceAction = (LostDeviceAction)action.ActionConfig;
        _actionDispatcher.ProcessCommand(lostDeviceAction);
    }

    /// <summary>
    /// Returns a completed task at once while OnFindStart runs on the thread pool. The caller does
    /// not wait for track mode, home location or feed handling, and does not see their exceptions.
    /// </summary>
    internal Task HandleFindStart(FindStart findStart)
    {
        _ = Task.Run(async () =>
        {
            _logger.LogDebug("{FindStart}", System.Text.Json.JsonSerializer.Serialize(findStart));
            await _monitorController.OnFindStart(findStart);
        });
        return Task.CompletedTask;
    }

    internal async Task HandleFindFeedRequest(FindFeedReq request)
    {
        await _monitorController.OnFindFeedRequest(request.TrackMode);
    }

    internal async Task<string> GetCurrentTrackMode()
    {
        return await _monitorController.GetCurrentTrackMode();
    }
    /// <summary>
    /// Disposing the previous timer before creating a new one means only the latest start's
    /// auto-stop can fire. The timer fires once, since its period is infinite. For example,
    /// BleAutoOff 15 stops advertising 15 minutes after this start; 0 fires at once.
    /// </summary>
    private async Task StartBleAdvertising(int durationMinutes)
    {
        await _bluetoothLEAdvertiser.Start();
        _bleTimer?.Dispose();
        _bleTimer = new Timer(
            async _ =>
            {
                try
                {
                    await StopBleAdvertising();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error auto-stopping Bluetooth advertising");
                }
            },
            null,
            TimeSpan.FromMinutes(durationMinutes),
            Timeout.InfiniteTimeSpan);
    }
    private async Task StopBleAdvertising()
    {
        try
        {
            // The snapshot is taken before awaiting Stop, so the compare-exchange below can tell
            // whether a newer start swapped in its own timer meanwhile.
            var timer = _bleTimer;
            await _bluetoothLEAdvertiser.Stop();
            // The timer is only cleared after Stop succeeds; if Stop throws, the pending auto-stop
            // stays and will try again. A timer set by a newer start is left in place.
            if (Interlocked.CompareExchange(ref _bleTimer, null, timer) == timer)
            {
                timer?.Dispose();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while stopping Bluetooth advertising");
        }
    }
}
