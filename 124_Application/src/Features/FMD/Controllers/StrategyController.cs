/*
 * Registers the GPS and Bluetooth finding strategies with the Finder, keyed by FinderType.
 * RegisterAvailableFinders must be called for the Finder to have any strategies from this
 * controller.
 */
using Application.Features.FMD.AbstractionLayer;
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.Strategies;
using Application.Features.FMD.Strategies.Bluetooth;
using Application.Features.FMD.Strategies.GPS;

namespace Application.Features.FMD.Controllers;

public class StrategyController
{
    private readonly BluetoothStrategy _bluetoothStrategy;
    private readonly GpsStrategy _gpsStrategy;
    private readonly Finder _finder;

    public StrategyController(Finder finder,
            BluetoothStrategy bluetoothStrategy,
            GpsStrategy gpsStartegy)
    {
        _finder = finder;
        _bluetoothStrategy = bluetoothStrategy;
        _gpsStrategy = gpsStartegy;
    }

    public void RegisterAvailableFinders()
    {

        // Each FinderType maps to exactly one strategy instance, both injected through the
        // constructor.
        Dictionary<FinderType, FindingStrategy> availableFinders = new()
        {
            {FinderType.GPS , _gpsStrategy} ,
            {FinderType.BLUETOOTH , _bluetoothStrategy}
        };


        _finder.RegisterFinders(availableFinders);

    }
}
