/*
 * Finding strategy that turns Bluetooth LE scan results into live feed data. Start subscribes to
 * the scanner and FindDevice begins a scan for a device id. Each result emits its RSSI as
 * "signal_strength" data, and the first result after Start or Stop is preceded by a "ble_comm"
 * true event. Stop unsubscribes, stops the scan and announces "ble_comm" false. Start must come
 * before results arrive, or they are not handled.
 */
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Strategies.Bluetooth.Abstractions;
using Microsoft.Extensions.Logging;

namespace Application.Features.FMD.Strategies.Bluetooth;

public class BluetoothStrategy : FindingStrategy
{
    private readonly IBluetoothLEScanner _bluetoothScanner;
    private readonly ILogger<BluetoothStrategy> _logger;
    /// <summary>
    /// Set by the first scan result and cleared by Stop, which keeps "ble_comm" on and off to one
    /// event each per run.
    /// </summary>
    private bool IsBluetoothStrategyOn;

    public BluetoothStrategy(IBluetoothLEScanner bluetoothScanner, ILogger<BluetoothStrategy> logger)
    {
        _logger = logger;
        _bluetoothScanner = bluetoothScanner;
    }

    public override Task Start(string trackMode,CancellationToken token)
    {
        // Calling Start again without Stop adds the handler a second time, so each result is then
        // handled twice.
        _bluetoothScanner.DataReceived += _bluetoothScanner_DataReceived;
        _logger.LogDebug("Starting Bluetooth strategy");
        return Task.CompletedTask;
    }

    public override async Task FindDevice(Device device)
    {
        await _bluetoothScanner.StartScan(device.Id);
    }

    public override async Task Stop(CancellationToken token)
    {
        // The scan is stopped and the handler removed even when no scan result arrived; the flag
        // only turns true once one does, so only then is "ble_comm" off announced.
        _bluetoothScanner.DataReceived -= _bluetoothScanner_DataReceived;
        await _bluetoothScanner.StopScan();
        if (IsBluetoothStrategyOn)
        {
            IsBluetoothStrategyOn = false;
            var data = new FinderData()
            {
                Type = "ble_comm",
                Data = IsBluetoothStrategyOn,
            };
            OnFeedLive(data);
            _logger.LogDebug("Stopping Bluetooth strategy");
        }
    }

    public override object GetData()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The data must be a boxed int or the cast throws; Proximity is always sent as 1.
    /// </summary>
    public override void FeedLiveData(object data)
    {
        FinderData feedData = new()
        {
            Type = "signal_strength",
            Data = new Dictionary<string, int>()
            {
                { "RSSI", (int)data },
                { "Proximity", 1 }
            }
        };
        OnFeedLive(feedData);
    }

    private void _bluetoothScanner_DataReceived(object? sender, Device device)
    {
        // The flag is raised before the signal data is fed, so listeners see "ble_comm" true ahead
        // of the first RSSI value.
        if (!IsBluetoothStrategyOn)
        {
            IsBluetoothStrategyOn = true;
            var data = new FinderData()
            {
                Type = "ble_comm",
                Data = IsBluetoothStrategyOn,
            };
            OnFeedLive(data);
        }

        FeedLiveData(device.Rssi);
    }
}
