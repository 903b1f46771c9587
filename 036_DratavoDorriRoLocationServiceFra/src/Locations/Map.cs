using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Represents the contents of the map
/// </summary>
public record Map(List<MapElement> MapElements);
