/*
 * Describes a building as a record with name, place identifier, address, country, a point position
 * and a type. Each text field is capped by a public length constant that its MaxLength attribute
 * reuses. The constructor stamps the creation time in UTC and leaves the creator ids empty.
 */
using System.ComponentModel.DataAnnotations;

using NetTopologySuite.Geometries;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Represents a building with its identification and placement details.
/// </summary>
public record Building : BaseModel, INamedModel
{
    public const int MaxNameLength = 250;
    public const int MaxPlaceIdLength = 2000;
    public const int MaxAddressLength = 500;
    public const int MaxCountryLength = 100;

    [MaxLength(MaxNameLength)]
    public new string Name { get; set; } = string.Empty;

    [MaxLength(MaxPlaceIdLength)]
    public string PlaceId { get; init; } = string.Empty;

    [MaxLength(MaxAddressLength)]
    public string Address { get; init; } = string.Empty;

    [MaxLength(MaxCountryLength)]
    public string Country { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to an empty point rather than null.
    /// </summary>
    public Point Position { get; init; } = Point.Empty;

    public BuildingType BuildingTypeId { get; set; } = BuildingType.Warehouse;

    public Building()
    {
        CreatedBy = ModifiedBy = Guid.Empty;
        // Taken when the object is constructed, so each new instance carries its own UTC creation
        // time.
        CreatedDate = DateTime.UtcNow;
    }
}
