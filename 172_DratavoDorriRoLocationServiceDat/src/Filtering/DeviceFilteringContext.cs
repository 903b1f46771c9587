using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.Framework.Geometry;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

/// <summary>
/// Represents the result of processing an EventData payload for 1 Device.
/// </summary>
public record DeviceFilteringContext(
    Device Device,
    Dictionary<string, Point2DF> CachedLocations,
    DeviceTransitionType TransitionType)
{
    /// <summary>
    /// Starts with no cached locations and an Unchanged transition.
    /// </summary>
    public DeviceFilteringContext(Device device)
        : this(device, [], DeviceTransitionType.Unchanged)
    {
    }
}
