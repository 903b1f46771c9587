using System;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Represents a summary item containing key information about a location.
/// </summary>
public sealed record LocationSummaryItem
{
    /// <summary>
    /// Initializes a new summary item for the location with the given identifier.
    /// </summary>
    /// <param name="id">The unique identifier of the location.</param>
    public LocationSummaryItem(Guid id)
    {
        Id = id;
    }

    public Guid Id { get; init; }

    public Guid BuildingId { get; init; }

    public Guid? DataProviderId { get; init; }

    public int FloorLevel { get; init; }

    public bool IsDefault { get; init; }

    public string Name { get; init; } = "";

    public string BuildingName { get; init; } = "";

    /// <summary>
    /// The default is Warehouse, not the first enum value, when no building type is set.
    /// </summary>
    public BuildingType BuildingTypeId { get; init; } = BuildingType.Warehouse;

    public Guid LocationImageId { get; init; }

    /// <summary>
    /// Each point pairs Longitude first and Latitude second, the reverse of the usual spoken order.
    /// </summary>
    public (double Longitude, double Latitude) GeoLocationPoint1 { get; init; }

    public (double Longitude, double Latitude) GeoLocationPoint2 { get; init; }

    /// <summary>
    /// The geometry points hold X and Y as float, while the geo points hold double.
    /// </summary>
    public (float X, float Y) GeometryPoint1 { get; init; }

    public (float X, float Y) GeometryPoint2 { get; init; }
}
