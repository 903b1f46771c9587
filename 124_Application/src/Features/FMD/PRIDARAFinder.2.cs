/*
 * Coordinates the strategies that locate a hunted device and relays what they report. StartFinder
 * takes the strategy map from Finder, keeps the device and starts the primary strategy in the
 * current track mode; strategies then call OnReceive, which forwards every data item as a
 * SendTrackingDataCommand. Location data, from a strategy or from UpdateDeviceLocation, is
 * measured against the target and, for a connected device, turns the Bluetooth strategy on within
 * a distance of 10 or off beyond it. A timeout helper stops Bluetooth 20 seconds after its last
 * signal. StartFinder must run first, since later calls rely on the map and device it sets.
 */
using Application.Core.PridaraBus;
using Application.Features.FMD.AbstractionLayer;
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.Controllers;
using Application.Features.FMD.Strategies;
using Application.Features.FMD.Strategies.Bluetooth.Helper;
using Domain.ValueObjects;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Features.FMD
{
    public class PRIDARAFinder : IFinderListener
    {
        /// <summary>
        /// Null before StartFinder and after StopFinder; StartStrategy and StopStrategy dereference
        /// it with the null-forgiving operator, so they require StartFinder to have run.
        /// </summary>
        private Dictionary<FinderType, Application.Features.FMD.AbstractionLayer.Abstractions.FindingStrategy>? strategies;
        private readonly ISender _sender;
        private readonly Finder _finder;
        private readonly ILogger<PRIDARAFinder> _logger;
        private readonly FindCache _findCache;
        private readonly FindController _findController;
        private BLETimeOutHelper? _bleTimeoutHelper;

        private AbstractionLayer.Models.Device? HuntingDeviceInfo { get; set; }
        public PRIDARAFinder(
            ISender sender,
            Finder finder,
            StrategyController strategyController,
            FindCache findCache,
            ILogger<PRIDARAFinder> logger,
            FindController findController)
        {
            _sender = sender;
            _finder = finder;
            _findCache = findCache;
            _logger = logger;
            strategyController.RegisterAvailableFinders();
            _findController = findController;
        }
        public async Task StartFinder(Application.Features.FMD.AbstractionLayer.Models.Device device)
        {
            _logger.LogDebug("Starting PRIDARAFinder");
            // Get the available finders from the Finder class
            strategies = _finder.GetFinders();
            // Instead of passing the entire FindSession, pass necessary details
            HuntingDeviceInfo = device;

            // Start the primary finder asynchronously
            await StartPrimaryFinder();
        }
        /// <summary>
        /// A listener callback with no awaiting caller, so the try/catch logs any failure instead
        /// of letting it escape.
        /// </summary>
        public async void OnReceive(Application.Features.FMD.AbstractionLayer.Models.FinderData data)
        {
            try
            {
                switch (data.Type)
                {
                    case "location":
                        // A location item whose payload is not a Coordinate skips the distance
                        // check but is still forwarded below.
                        if (data.Data is Coordinate location)
                        {
                            // Check for secondary strategy
                            await CheckForSecondaryStrategyAsync(location);
                        }
                        break;
                    case "signal_strength":
                        _logger.LogDebug("Received bluetooth signal");
                        // Restarts the Bluetooth silence countdown; does nothing until a Bluetooth
                        // start has created the helper.
                        _bleTimeoutHelper?.SignalReceived();
                        break;
                    // Needs no local handling; only forwarded below.
                    case "ble_comm":
                        break;
                    // Unknown types are logged yet still forwarded below.
                    default:
                        _logger.LogWarning("Unhandled FinderDataType: {Type}", data.Type);
                        break;
                }

                // Process the received data
                await _sender.Send(new SendTrackingDataCommand(data));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to process finder data of type {Type}", data.Type);
            }

        }
        public void StopFinder(CancellationToken token = default)
        {
            // Never started or already stopped: returns at once, so repeated calls do nothing.
            if (strategies is null)
                return;

            foreach (var strategy in strategies.Values)
            {
                strategy.Stop(token);
            }
            // Clearing both makes a later StartFinder reload the strategy map and device.
            strategies = null;
            HuntingDeviceInfo = null;
            _logger.LogDebug("Stopping PRIDARAFinder");
        }

        public void UpdateHuntingDeviceLocation(Coordinate latestLocation)
        {
            // Check if HuntingDeviceInfo is not null and update the Location
            if (HuntingDeviceInfo != null)
            {
                // Stores the coordinate as a string, which CheckForSecondaryStrategyAsync parses
                // back as the target location.
                HuntingDeviceInfo.Location = latestLocation.ToString();
            }
        }

        /// <summary>
        /// Gives a location supplied from outside the same path as one from a strategy: distance
        /// check first, then forwarding.
        /// </summary>
        public async Task UpdateDeviceLocation(Coordinate currentLocation)
        {
            var data = new AbstractionLayer.Models.FinderData
            {
                Type = "location",
                Data = currentLocation
            };

            // Check for secondary strategy
            await CheckForSecondaryStrategyAsync(currentLocation);
            

            await _sender.Send(new SendTrackingDataCommand(data));
        }

        private async Task StartPrimaryFinder()
        {
            //Track Mode
            var trackMode = await _findController.GetCurrentTrackMode();

            // Start the primary finding strategy
            var primaryStrategyType = _finder.GetPrimaryFinder();
            await StartStrategy(primaryStrategyType, trackMode);
        }

        private async Task StartSecondaryFinder(double distanceMeters = 0)
        {
            //Track Mode
            var trackMode = await _findController.GetCurrentTrackMode();

            // For example, 8 starts Bluetooth, 15 stops it and exactly 10 still starts it; the
            // default of 0 also starts it. Each in-range location calls StartStrategy again, which
            // restarts the strategy and replaces the timeout helper.
            if (distanceMeters <= 10)
            {
                await StartStrategy(FinderType.BLUETOOTH, trackMode);
            }
            else
            {
                StopStrategy(FinderType.BLUETOOTH);
            }
        }

        private async Task StartStrategy(FinderType finderType, string trackMode, CancellationToken token = default)
        {
            // A finder type missing from the map is skipped silently.
            if (strategies!.TryGetValue(finderType, out var strategy))
            {
                // Registers this instance before starting, so whatever the strategy reports
                // reaches OnReceive.
                strategy.StartListener(this);
                await strategy.Start(trackMode,token);
                await strategy.FindDevice(HuntingDeviceInfo!);

                if(finderType == FinderType.BLUETOOTH)
                {
                    // Disposes the helper from any earlier Bluetooth start, so only one timer can
                    // stop the strategy.
                    _bleTimeoutHelper?.Dispose();
                    _bleTimeoutHelper = new BLETimeOutHelper(20000, () =>
                    {
                        // If StopFinder has already cleared the device, a late timeout does
                        // nothing.
                        if (HuntingDeviceInfo == null) return;
                        
                        // 20 seconds passed without receiving a signal
                        _logger.LogWarning("No signal received in 20 seconds, stopping BLE strategy.");
                        StopStrategy(FinderType.BLUETOOTH, CancellationToken.None);
                    });
                }
            }
        }
        private void StopStrategy(FinderType finderType, CancellationToken token = default)
        {
            if (strategies!.TryGetValue(finderType, out var strategy))
            {
                strategy.Stop(token);
                if (finderType == FinderType.BLUETOOTH)
                {
                    _bleTimeoutHelper?.Dispose();
                }
            }
        }

        /// <summary>
        /// When the device's own Location does not parse, the cached hunt's last known location
        /// serves as the target instead.
        /// </summary>
        private async Task CheckForSecondaryStrategyAsync(Coordinate data)
        {
            // Get the destination location
            if (!Coordinate.TryParse(HuntingDeviceInfo!.Location, out var destinationLocation) &&
                Coordinate.TryParse(_findCache.CurrentHunt.MissingDevice.LastLocation!, out var lastLocation))
            {
                destinationLocation = lastLocation;
            }

            // Calculate the distance to the destination location
            var distanceToTarget = data.DistanceTo(ref destinationLocation);

            // Start secondary finder if the device is connected
            if (HuntingDeviceInfo.IsConnected)
            {
                // A disconnected device never starts or stops Bluetooth here, whatever the
                // distance.
                await StartSecondaryFinder(distanceToTarget);
            }
        }
    }
}
