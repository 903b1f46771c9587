/*
 * Extends a telemetry meter item with a refresh step that returns the updated floor statistics as
 * a read-only map keyed by Guid.
 */
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing.Telemetry;

/// <summary>
/// Interface for telemetry items that expose floor statistics.
/// </summary>
public interface IFloorStatisticsMeterItem : IMeterItem
{
    IReadOnlyDictionary<Guid, FloorStatisticsModel> Update();
}
