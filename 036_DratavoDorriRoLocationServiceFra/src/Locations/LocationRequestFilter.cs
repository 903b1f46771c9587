using System;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Specifies criteria for filtering locations in a request.
/// </summary>
/// <param name="LocationIds">Optional array of location identifiers to include in the result set.</param>
/// <param name="BuildingName">Optional building name to filter locations.</param>
/// <param name="LocationName">Optional location name to filter locations.</param>
public sealed record LocationRequestFilter
{
    /// <summary>
    ///     Optional array of location identifiers to include in the result set.
    /// </summary>
    public Guid[] LocationIds { get; init; }

    /// <summary>
    ///     Optional building name to filter locations.
    /// </summary>
    public string BuildingName { get; init; }

    /// <summary>
    ///     Optional location name to filter locations.
    /// </summary>
    public string LocationName { get; init; }
}
