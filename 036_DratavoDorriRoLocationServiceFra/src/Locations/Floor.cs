using System.Text.Json.Serialization;

using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// A floor on a building.
/// </summary>
public record Floor : BaseModel, INamedModel
{
    /// <summary>
    /// The geographic SRID is shared with the building validator. The Euclidean SRID of 0 marks
    /// plan coordinates with no earth reference.
    /// </summary>
    public const int GeographySrId = 4326;
    public const int EuclideanSrId = 0;

    /// <summary>
    /// These limits are public constants so that other code can check reference IDs against them.
    /// </summary>
    public const int MaxIncomingIdLength = 100;
    public const int MaxOutgoingIdLength = 150;
    public const int MaxNameLength = 250;

    /// <summary>
    /// The geometry fields are excluded from JSON and start as empty points, so readers never see
    /// null before a value is set.
    /// </summary>
    [JsonIgnore]
    private Point _geometryPoint1 = EuclideanFactory.CreatePoint();

    [JsonIgnore]
    private Point _geometryPoint2 = EuclideanFactory.CreatePoint();

    [JsonIgnore]
    private Point _geoLocationPoint1 = GeographyFactory.CreatePoint();

    [JsonIgnore]
    private Point _geoLocationPoint2 = GeographyFactory.CreatePoint();

    /// <summary>
    /// Plan points use single-precision floats, so a plan coordinate such as 1.1 is stored as the
    /// nearest float value. Geographic points keep double precision.
    /// </summary>
    internal static GeometryFactory GeographyFactory { get; } = new GeometryFactory(PrecisionModel.Floating.Value, GeographySrId);
    internal static GeometryFactory EuclideanFactory { get; } = new GeometryFactory(PrecisionModel.FloatingSingle.Value, EuclideanSrId);

    /// <summary>
    /// The name of the floor. 250 characters.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Description for the floor.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// The ID of the floor images.
    /// </summary>
    public Guid LocationImageId { get; set; }

    /// <summary>
    /// The ID of the data provider.
    /// </summary>
    public Guid? DataProviderId { get; set; }

    /// <summary>
    /// Floor references.
    /// </summary>
    public FloorReference FloorReference { get; set; } = new FloorReference();

    /// <summary>
    /// The floor level.
    /// This should be an integer value where 0 represents the ground level (ex: first floor), >0 values represent levels
    /// above the ground level (ex: second, third, fourth floor) - and negative values represent levels below the
    /// ground level (ex: basement, sub-basement, etc).
    /// </summary>
    public int FloorLevel { get; set; }

    /// <summary>
    /// The flag indicating the default floor of a building.
    /// "default floor" is defined as the one floor that is mapped to the lowest floor level.
    /// Each building must have only one default floor.
    /// </summary>
    public bool IsDefault { get; set; }

    /// <summary>
    /// The associated building.
    /// </summary>
    public Building Building { get; set; } = new Building();

    /// <summary>
    /// First position point. This point resides in 3D Euclidean plane together with second position and does not have to be located on a polygon.
    /// </summary>
    public virtual Point GeometryPoint1
    {
        get => _geometryPoint1;
        // A null value becomes an empty Euclidean point. A non-null value is stored as given, with
        // its own SRID and precision unchanged.
        set => _geometryPoint1 = value ?? EuclideanFactory.CreatePoint();
    }

    /// <summary>
    /// First geo-location point. This point resides in 3D Geographical plane together with second geo-location and does not have to be located on a polygon.
    /// </summary>
    public virtual Point GeoLocationPoint1
    {
        get => _geoLocationPoint1;
        // A new point is rebuilt from the given coordinate so it always carries the geographic
        // SRID and precision. A null point, or one with no coordinate, becomes an empty point.
        // Only the first coordinate is kept.
        set => _geoLocationPoint1 = value?.Coordinate == null ? GeographyFactory.CreatePoint() : GeographyFactory.CreatePoint(value.Coordinate);
    }

    /// <summary>
    /// Second position point. This point resides in 3D Euclidean plane together with first position and does not have to be located on a polygon.
    /// </summary>
    public virtual Point GeometryPoint2
    {
        get => _geometryPoint2;
        set => _geometryPoint2 = value ?? EuclideanFactory.CreatePoint();
    }

    /// <summary>
    /// Second geo-location point. This point resides in 3D Geographical plane together with first geo-location and does not have to be located on a polygon.
    /// </summary>
    public virtual Point GeoLocationPoint2
    {
        get => _geoLocationPoint2;
        // Follows the same rules as GeoLocationPoint1, so the two geo-location points always share
        // one factory.
        set => _geoLocationPoint2 = value?.Coordinate == null ? GeographyFactory.CreatePoint() : GeographyFactory.CreatePoint(value.Coordinate);
    }
}
