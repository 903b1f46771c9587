/*
 * Listens for Bluetooth LE advertisements that carry manufacturer data with company ID 0xFFFE.
 * DataReceived is raised with the signal strength each time the ID extracted from an advertisement
 * matches the target set by StartScan. StartScan and StopScan pair subscribing to Received, and
 * enabling or disabling the radio, with the watcher's Started state.
 */
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Interfaces;
using Application.Features.FMD.Strategies.Bluetooth.Abstractions;
using Infrastructure.Windows.Helpers;
using Microsoft.Extensions.Logging;
using Windows.Devices.Bluetooth.Advertisement;

namespace Infrastructure.Windows.Bluetooth
{
    internal class BluetoothLEScanner : IBluetoothLEScanner
    {
        private readonly BluetoothLEAdvertisementWatcher _watcher;
        private readonly ILogger<BluetoothLEScanner> _logger;
        private readonly IBluetoothRadio _radio;
        /// <summary>
        /// Raised once for every matching advertisement, so subscribers get a running series of
        /// RSSI readings for one device.
        /// </summary>
        public event EventHandler<Device>? DataReceived;

        /// <summary>
        /// Empty until StartScan sets it; compared with extracted IDs ignoring case.
        /// </summary>
        private string _deviceID = "";

        public BluetoothLEScanner(ILogger<BluetoothLEScanner> logger, IBluetoothRadio radio)
        {
            _logger = logger;
            _radio = radio;
            _watcher = new()
            {
                ScanningMode = BluetoothLEScanningMode.Active
            };
            // Only advertisements whose manufacturer data has this company ID reach
            // OnAdvertisementReceived.
            BluetoothLEManufacturerData data = new() { CompanyId = 0xFFFE };
            _watcher.AdvertisementFilter.Advertisement.ManufacturerData.Add(data);
        }

        /// <summary>
        /// Sets the target ID before restarting, so a running scan switches over to the new device.
        /// Stopping also turns the radio off, so it is enabled again after any stop.
        /// </summary>
        public async Task StartScan(string deviceID)
        {
            _deviceID = deviceID;
            if (_watcher.Status == BluetoothLEAdvertisementWatcherStatus.Started)
            {
                await StopScan();
            }

            await _radio.Enable();
            // StopScan removes this handler before the restart above, so it is never subscribed
            // twice.
            _watcher.Received += OnAdvertisementReceived;
            _watcher.Start();
            _logger.LogDebug("Started scanning");
        }

        public async Task StopScan()
        {
            if (_watcher.Status == BluetoothLEAdvertisementWatcherStatus.Started)
            {
                // The watcher stop, handler removal and radio disable run together on a
                // thread-pool task that is awaited.
                await Task.Run(async () =>
                {
                    _watcher.Stop();
                    _watcher.Received -= OnAdvertisementReceived;
                    await _radio.Disable();
                    _logger.LogDebug("Stopped scanning");
                });
            }
        }

        private void OnAdvertisementReceived(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            var id = BluetoothHelper.ExtractDeviceId(args.Advertisement);
            // Advertisements from other devices are ignored silently, and so is an ID that matches
            // nothing.
            if (string.Equals(id, _deviceID, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogInformation("\n Name: {Name} \n Address: {Address}\n Rx: {Rx}\n Id: {ID}",
                args.Advertisement.LocalName,
                args.BluetoothAddress,
                args.RawSignalStrengthInDBm,
                id);

                // Reports the stored target ID, not the extracted string, so callers get back the
                // casing they passed to StartScan.
                Device device = new() { Id = _deviceID, Rssi = args.RawSignalStrengthInDBm };
                DataReceived?.Invoke(this, device);
            }
        }
    }
}
