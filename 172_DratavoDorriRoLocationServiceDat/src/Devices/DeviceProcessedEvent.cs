/*
 * Event for a device after processing, extending the base device event with the floor and the
 * previous position.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

public record DeviceProcessedEvent(
    Device Device,
    DateTime Timestamp,
    DeviceTransitionType DeviceTransitionType,
    CoreDevice PreviousPosition,
    Floor Floor
) : DeviceBaseEvent(Device, Timestamp, DeviceTransitionType)
{
    public Floor Floor { get; init; } = Floor;
    public CoreDevice PreviousPosition { get; set; } = PreviousPosition;

    public bool IsGenerated { get; init; }

    /// <summary>
    /// Builds from a filtered event, copying its device, timestamp and transition type and carrying
    /// its IsGenerated flag over.
    /// </summary>
    public DeviceProcessedEvent(DeviceFilteredEvent original, CoreDevice previousPosition, Floor floor) :
        this(
            original.Device,
            original.Timestamp,
            original.DeviceTransitionType,
            previousPosition,
            floor
        ) => IsGenerated = original.IsGenerated;
}
