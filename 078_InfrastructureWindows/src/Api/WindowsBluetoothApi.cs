/*
 * Exposes the machine's Bluetooth state as an external data source whose enumeration yields a
 * single BluetoothInfo snapshot built from BluetoothStatusHelper queries.
 */
using Application.Abstractions;
using Domain.ValueObjects;
using Infrastructure.Windows.Bluetooth;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

namespace Infrastructure.Windows.Api;

public sealed class WindowsBluetoothApi : IExternalApi<BluetoothInfo>
{
    private readonly ILogger<WindowsBluetoothApi> _logger;

    public WindowsBluetoothApi(
        ILogger<WindowsBluetoothApi> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// No query runs until the caller enumerates, and each enumeration yields exactly one fresh
    /// snapshot.
    /// </summary>
    public async IAsyncEnumerable<BluetoothInfo> Fetch()
    {
        yield return await GetBluetoothInfo();
    }

    private async Task<BluetoothInfo> GetBluetoothInfo()
    {
        // The helper calls are awaited one after another in initializer order, so an exception
        // from any of them escapes Fetch and nothing is yielded.
        return new BluetoothInfo
        {
            IsEnabled = await BluetoothStatusHelper.IsBleAdapterEnabled(),
            IsConnected = await BluetoothStatusHelper.IsBleConnected(),
            ConnectedName = await BluetoothStatusHelper.GetAllConnectedBluetoothDeviceNames(),
            BondedCount = await BluetoothStatusHelper.GetBondedDevicesCount()
        };
    }

}
