/*
 * Carries one device and its transition type through the pipeline steps, along with a floor and a
 * previous position that steps may set.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

public record DeviceProcessingContext(Device Device, DeviceTransitionType TransitionType)
{
    public FloorWithTransformation? Floor { get; set; }
    public CoreDevice? PreviousPosition { get; set; }
}
