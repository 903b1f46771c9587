using Application.Features.FMD.Interfaces;
using Windows.Devices.Radios;

namespace Infrastructure.Windows.Bluetooth;

/// <summary>
/// Switches the Bluetooth radio (Windows.Devices.Radios); does nothing on machines without one.
/// </summary>
internal sealed class BluetoothRadio : IBluetoothRadio
{
    public Task Enable() => SetState(RadioState.On);

    public Task Disable() => SetState(RadioState.Off);

    private static async Task SetState(RadioState state)
    {
        var radio = (await Radio.GetRadiosAsync()).FirstOrDefault(r => r.Kind == RadioKind.Bluetooth);
        if (radio is not null && radio.State != state)
            await radio.SetStateAsync(state);
    }
}
