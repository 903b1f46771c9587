using Application.Abstractions;
using Application.Common;
using Domain.ValueObjects;
using Windows.Devices.Sensors;

namespace Infrastructure.Windows.Api;

/// <summary>
/// Raises a drop when the accelerometer reads free fall (total acceleration under 0.3 g).
/// Devices without an accelerometer raise nothing.
/// </summary>
internal sealed class WindowsDeviceDropApi : IEventApi<DeviceDropInfo>
{
    private const double FREE_FALL_G = 0.3;

    private readonly Accelerometer? _accelerometer = Accelerometer.GetDefault();

    public event EventHandler<EventDataArgs<DeviceDropInfo>>? EmitEvent;

    public Task Subscribe(CancellationToken token) => Task.CompletedTask;

    public async Task Listen(CancellationToken token)
    {
        if (_accelerometer is not null)
            _accelerometer.ReadingChanged += OnReadingChanged;
        try
        {
            while (!token.IsCancellationRequested)
                await Task.Delay(Timeout.Infinite, token);
        }
        finally
        {
            if (_accelerometer is not null)
                _accelerometer.ReadingChanged -= OnReadingChanged;
        }
    }

    public Task UnSubscribe(CancellationToken token) => Task.CompletedTask;

    private void OnReadingChanged(Accelerometer sender, AccelerometerReadingChangedEventArgs args)
    {
        var r = args.Reading;
        var g = Math.Sqrt(r.AccelerationX * r.AccelerationX + r.AccelerationY * r.AccelerationY + r.AccelerationZ * r.AccelerationZ);
        if (g < FREE_FALL_G)
            EmitEvent?.Invoke(this, new EventDataArgs<DeviceDropInfo>(new DeviceDropInfo { Acceleration = g }));
    }
}
