/*
 * Declares a floor statistics record and a meter item whose Update returns those records keyed by
 * Guid.
 */
using Dratavo.DorriRo.LocationService.Database.Model;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing.Telemetry;

/// <summary>
/// LocationSearchPath is nullable, while the other string members are not.
/// </summary>
public record FloorStatisticsModel(string Name, string SearchPath, string? LocationSearchPath, int DevicesCount);

public interface IFloorStatisticsMeterItem : IMeterItem
{
    IReadOnlyDictionary<Guid, FloorStatisticsModel> Update();
}
