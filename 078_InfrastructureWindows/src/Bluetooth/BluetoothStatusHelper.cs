using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;

namespace Infrastructure.Windows.Bluetooth;

/// <summary>
/// Bluetooth adapter and device state read through WinRT device enumeration.
/// </summary>
internal static class BluetoothStatusHelper
{
    public static async Task<bool> IsBleAdapterEnabled()
    {
        var adapter = await BluetoothAdapter.GetDefaultAsync();
        if (adapter is null) return false;
        var radio = await adapter.GetRadioAsync();
        return radio?.State == RadioState.On;
    }

    public static async Task<bool> IsBleConnected() => (await FindConnected()).Count > 0;

    /// <summary>Names of the connected devices, comma separated.</summary>
    public static async Task<string> GetAllConnectedBluetoothDeviceNames() =>
        string.Join(", ", (await FindConnected()).Select(d => d.Name));

    public static async Task<int> GetBondedDevicesCount() =>
        (await DeviceInformation.FindAllAsync(BluetoothDevice.GetDeviceSelectorFromPairingState(true))).Count;

    private static async Task<IReadOnlyList<DeviceInformation>> FindConnected() =>
        await DeviceInformation.FindAllAsync(
            BluetoothDevice.GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus.Connected));
}
