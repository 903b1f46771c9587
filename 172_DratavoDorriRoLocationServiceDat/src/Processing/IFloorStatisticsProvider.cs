/*
 * Lets callers read the current per-floor statistics as a sequence, without depending on how they
 * are gathered.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

/// <summary>
/// Interface for providing floor statistics. 
/// </summary>
public interface IFloorStatisticsProvider
{
    IEnumerable<FloorStatistics> GetStatistics();
}
