/*
 * Runs a device hunt by starting finding strategies and relaying what they report. StartFinder
 * must be called first: it loads the strategy map, stores the hunted device and starts the primary
 * strategy in the current track mode. Strategies call back into OnReceive as the listener. Each
 * location report measures how far the hunter is from the hunt's starting point and, while the
 * device is connected, starts the Bluetooth strategy within 10 m or stops it beyond that. Handled
 * reports are then sent on as SendTrackingDataCommand through MediatR. A Bluetooth watchdog stops
 * that strategy after 20 s without signal, and StopFinder stops every strategy and clears the hunt
 * state.
 */
using Application.Common;
using Application.Core.PridaraBus;
using Application.Features.FMD.AbstractionLayer;
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Controllers;
using Application.Features.FMD.Strategies;
using Application.Features.FMD.Strategies.Bluetooth.Helper;
using Domain.ValueObjects;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Features.FMD;

/// <summary>
/// Implements IFinderListener so that each strategy started here can hand its data back through
/// OnReceive.
/// </summary>
public class PridaraFinder : IFinderListener
{
    private readonly ISender _sender;
    private readonly Finder _finder;
    private Device HuntingDeviceInfo { get; set; }
    /// <summary>
    /// Set by StartFinder and set to null by StopFinder. Null means no hunt is running, and
    /// StopFinder uses this to return early.
    /// </summary>
    private Dictionary<FinderType, FindingStrategy> strategies;
    private readonly ILogger<PridaraFinder> _logger;
    private readonly FindSessionCache _findCache;
    private readonly FindController _findController;
    /// <summary>
    /// Created anew on each Bluetooth start; SignalReceived on it is called for every
    /// signal_strength report.
    /// </summary>
    private BleTimeOutHelper _bleTimeoutHelper;

    public PridaraFinder(ISender sender, Finder finder, StrategyController strategyController,
        FindSessionCache findCache, ILogger<PridaraFinder> logger, FindController findController)
    {
        _sender = sender;
        _finder = finder;
        _findCache = findCache;
        _logger = logger;
        // Registers the available finders once, when this object is built, ahead of any
        // StartFinder call that reads them through Finder.GetFinders.
        strategyController.RegisterAvailableFinders();
        _findController = findController;
    }

    public async Task StartFinder(Device device)
    {
        _logger.LogDebug("Starting PridaraFinder");
        // The map is fetched again on every start, so a start that follows StopFinder gets a
        // populated map rather than the null that StopFinder leaves.
        strategies = _finder.GetFinders();
        this.HuntingDeviceInfo = device;
        await StartPrimaryFinder();
    }

    public async Task OnReceive(FinderData data)
    {
        // Only location, signal_strength and ble_comm reports are forwarded. Any other type is
        // logged and dropped before the send.
        switch (data.Type)
        {
            case "location":
                // A location report whose payload is not a Coordinate skips the distance check but
                // is still forwarded.
                if (data.Data is Coordinate currentLocation)
                {
                    await CheckForSecondaryStrategyAsync(currentLocation);
                }

                break;
            case "signal_strength":
                _logger.LogDebug("Received bluetooth signal");
                // _bleTimeoutHelper is only set once the Bluetooth strategy has started; a
                // signal_strength message arriving before that has no watchdog to reset.
                _bleTimeoutHelper?.SignalReceived();
                break;
            case "ble_comm":
                break;
            default:
                _logger.LogWarning("Unhandled FinderDataType: {Type}", data.Type);
                return; // Don't send
        }

        await _sender.Send(new SendTrackingDataCommand(data));
    }

    public void StopFinder(CancellationToken token = default)
    {
        // Makes a second StopFinder, or a StopFinder with no prior start, a no-op.
        if (strategies is null) return;

        foreach (var strategy in strategies.Values)
            strategy.Stop(token);

        strategies = null;
        // Clearing the device also turns a still-pending watchdog callback into a no-op, because
        // that callback checks HuntingDeviceInfo first.
        HuntingDeviceInfo = null;
        _logger.LogDebug("Stopping PridaraFinder");
    }

    public void UpdateHuntingDeviceLocation(Coordinate latestLocation)
    {
        // The location is kept as the Coordinate's string form, which
        // CheckForSecondaryStrategyAsync parses back with Coordinate.TryParse.
        if (HuntingDeviceInfo is not null)
            HuntingDeviceInfo.Location = latestLocation.ToString();
    }

    public async Task UpdateDeviceLocation(Coordinate currentLocation)
    {
        // Builds the same location FinderData that a strategy would report, so this path also runs
        // the distance check and then the send.
        var data = new FinderData
        {
            Type = "location",
            Data = currentLocation
        };

        await CheckForSecondaryStrategyAsync(currentLocation);
        await _sender.Send(new SendTrackingDataCommand(data));
    }

    private async Task StartPrimaryFinder()
    {
        // The track mode is read on every start, so a strategy always starts in the mode current
        // at that moment.
        var trackMode = await _findController.GetCurrentTrackMode();
        var primaryFinder = _finder.GetPrimaryFinder();
        await StartStrategy(primaryFinder, trackMode);
    }

    private async Task StartSecondaryFinder(double distanceMeters = 0)
    {
        var trackMode = await _findController.GetCurrentTrackMode();

        // At 10 m or less Bluetooth starts, so 8.5 starts it and 12 stops it. Calling with no
        // argument takes the default of 0, which starts it.
        if (distanceMeters <= 10)
            await StartStrategy(FinderType.BLUETOOTH, trackMode);
        else
            StopStrategy(FinderType.BLUETOOTH);
    }

    private async Task StartStrategy(FinderType finderType, string trackMode, CancellationToken token = default)
    {
        // A finder type that is missing from the map is ignored with no error.
        if (strategies.TryGetValue(finderType, out var strategy))
        {
            // The listener is attached before Start and FindDevice, so data the strategy emits
            // during those calls already reaches OnReceive.
            strategy.StartListener(this);
            await strategy.Start(trackMode, token);
            await strategy.FindDevice(HuntingDeviceInfo);
            // BLE watchdog
            if (finderType == FinderType.BLUETOOTH)
            {
                // Each start disposes the previous watchdog and replaces it. With no signal for
                // 20000 ms, the Bluetooth strategy stops.
                _bleTimeoutHelper?.Dispose();
                _bleTimeoutHelper = new BleTimeOutHelper(timeoutDuration: 20000, // 20 seconds
                    onTimeout: () =>
                    {
                        // The watchdog can fire after StopFinder; this check keeps it from
                        // stopping a strategy once no hunt is active.
                        if (HuntingDeviceInfo is not null)
                        {
                            _logger.LogWarning("No signal received in 20 seconds, stopping BLE strategy.");
                            StopStrategy(FinderType.BLUETOOTH, CancellationToken.None);
                        }
                    });
            }
        }
    }

    private void StopStrategy(FinderType finderType, CancellationToken token = default)
    {
        if (strategies.TryGetValue(finderType, out var strategy))
        {
            strategy.Stop(token);
            if (finderType == FinderType.BLUETOOTH)
            {
                _bleTimeoutHelper?.Dispose();
            }
        }
    }


    private async Task CheckForSecondaryStrategyAsync(Coordinate data)
    {
        // The start point is the hunted device's stored location. If that does not parse, the
        // missing device's last location from the cached hunt is used. If neither parses, the
        // value that the failed TryParse leaves is used.
        if (!Coordinate.TryParse(HuntingDeviceInfo.Location, out var beginningLocation) &&
            Coordinate.TryParse(_findCache.CurrentHunt.MissingDevice.LastLocation, out var fallbackLocation))
            beginningLocation = fallbackLocation;

        // The result is passed to StartSecondaryFinder as distanceMeters.
        var delta = data.DistanceTo(ref beginningLocation);

        // The distance is computed in every case, but Bluetooth is only started or stopped while
        // the device reports being connected.
        if (HuntingDeviceInfo.IsConnected)
            await StartSecondaryFinder(delta);
    }
}
