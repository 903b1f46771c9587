/*
 * Exposes a parameterless GetStatistics call returning a sequence of FloorStatistics items.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

public interface IFloorStatisticsProvider
{
    public IEnumerable<FloorStatistics> GetStatistics();
}
