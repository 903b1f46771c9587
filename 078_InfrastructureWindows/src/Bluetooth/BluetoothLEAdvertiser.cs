/*
 * Broadcasts this device's ID over Bluetooth LE as manufacturer data so a scanner can pick it up.
 * Start enables the radio, asks MediatR for the configuration holding the ID, packs the hex ID
 * into a payload, attaches a status logger and starts publishing. Stop detaches the logger, stops
 * the publisher and disables the radio. One flag guards both methods, so a repeated Start or Stop
 * does nothing.
 */
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using Application.Features.FMD.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using Application.Core.MobiControl;

namespace Infrastructure.Windows.Bluetooth
{
    internal class BluetoothLEAdvertiser : IBluetoothLEAdvertiser
    {
        private readonly BluetoothLEAdvertisementPublisher _publisher;

        private readonly ILogger<BluetoothLEAdvertiser> _logger;

        private readonly IBluetoothRadio _bluetoothRadio;

        private readonly ISender _sender;
        /// <summary>
        /// Set only after the publisher has started and cleared after it stops, so Start and Stop
        /// can each be called repeatedly.
        /// </summary>
        private bool _isAdvertising = false;

        public BluetoothLEAdvertiser(ILogger<BluetoothLEAdvertiser> logger, IBluetoothRadio bluetoothRadio, ISender sender)
        {
            _sender = sender;
            _logger = logger;
            _bluetoothRadio = bluetoothRadio;
            _publisher = new();
        }

        public async Task Start()
        {
            if (_isAdvertising)
            {
                return;
            }

            await _bluetoothRadio.Enable();

            // Clearing first keeps a single manufacturer section when Start runs again after a
            // Stop.
            _publisher.Advertisement.ManufacturerData.Clear();
            _publisher.Advertisement.ManufacturerData.Add(
                CreateData(await GetDeviceID()));

            // Attached on each Start and removed in Stop; the flag check keeps it from being
            // registered twice.
            _publisher.StatusChanged += _publisher_StatusChanged;
            _publisher.Start();
            _logger.LogDebug("BluetoothLE advertising started");
            _isAdvertising = true;
        }

        public async Task Stop()
        {
            if (_isAdvertising)
            {
                await _bluetoothRadio.Disable();

                _publisher.StatusChanged -= _publisher_StatusChanged;
                _publisher.Stop();
                _logger.LogDebug("BluetoothLE advertising stopped");
                _isAdvertising = false;
            }
            await Task.CompletedTask;
        }

        private void _publisher_StatusChanged(BluetoothLEAdvertisementPublisher sender, BluetoothLEAdvertisementPublisherStatusChangedEventArgs args)
        {
            _logger.LogDebug("{Status}, {Error}", args.Status, args.Error);
        }

        private BluetoothLEManufacturerData CreateData(string data)
        {
            // Parses the ID as pairs of hex digits, e.g. "0A1B" gives bytes 0x0A, 0x1B and the
            // payload 00 0A 1B. An odd last digit is dropped by the integer division, and a
            // non-hex pair makes Convert.ToByte throw FormatException.
            byte headerValue = 0x00;
            byte[] bytes = Enumerable.Range(0, data.Length / 2)
                .Select(i => Convert.ToByte(data.Substring(i * 2, 2), 16))
                .ToArray();

            byte[] header = new byte[bytes.Length + 1];
            header[0] = headerValue;
            System.Buffer.BlockCopy(bytes, 0, header, 1, bytes.Length);
            // The company ID must match the 0xFFFE filter set in BluetoothLEScanner, or the
            // scanner never sees the advertisement.
            return new BluetoothLEManufacturerData(0xFFFE,
                 header.AsBuffer());
        }

        private async Task<string> GetDeviceID()
        {
            // The ID is the DeviceId property of the configuration that the sender returns for
            // this query.
            var deviceId = await _sender.Send(new GetMobiControlConfigQuery());

            return deviceId.DeviceId;
        }
    }
}
