/*
 * Abstract base record for device events that carries the device, the event time and a transition
 * type. Derived records must call the protected constructor, which sets all three, and Deconstruct
 * returns them in that same order, so instances can be taken apart with positional patterns.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

using System;
using System.Diagnostics;

public abstract record DeviceBaseEvent
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Device _device;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DateTime _timestamp;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DeviceTransitionType _deviceTransitionType;

    protected DeviceBaseEvent(
        Device Device,
        DateTime Timestamp,
        DeviceTransitionType DeviceTransitionType)
    {
        _device = Device;
        _timestamp = Timestamp;
        _deviceTransitionType = DeviceTransitionType;
    }

    public Device Device
    {
        get => _device;
        init => _device = value;
    }

    public DateTime Timestamp
    {
        get => _timestamp;
        init => _timestamp = value;
    }

    public DeviceTransitionType DeviceTransitionType
    {
        get => _deviceTransitionType;
        // Unlike Device and Timestamp, which are init-only, this value can change after
        // construction, and because record equality compares fields, changing it also changes
        // equality.
        set => _deviceTransitionType = value;
    }
    public void Deconstruct(out Device Device, out DateTime Timestamp, out DeviceTransitionType DeviceTransitionType)
    {
        Device = this.Device;
        Timestamp = this.Timestamp;
        DeviceTransitionType = this.DeviceTransitionType;
    }
}
