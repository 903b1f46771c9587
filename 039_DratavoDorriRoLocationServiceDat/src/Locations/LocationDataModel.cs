/*
 * Entity record for the Locations table describing a floor: its name, level, default flag, owning
 * building, description, image and provider identifiers, and four corner points of its floor plan.
 * GeometryPoint1 and GeometryPoint2 are planar floor-plan coordinates tied to Floor.EuclideanSrId,
 * while GeoLocationPoint1 and GeoLocationPoint2 are geographic coordinates tied to
 * Floor.GeographySrId. Each point setter rejects non-point geometries and, for non-empty values, a
 * wrong SRID. The constructor gives the points empty values and gives the text fields and Building
 * non-null values.
 */
using NetTopologySuite;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Database.Access.Core;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

[Table("Locations")]
internal sealed record LocationDataModel : BaseDataModel, INamedModel
{
    /// <summary>
    /// Backing fields let the setters validate before storing; the constructor assigns them
    /// directly and bypasses the checks.
    /// </summary>
    private Geometry _geometryPoint1;
    private Geometry _geometryPoint2;
    private Geometry _geoLocationPoint1;
    private Geometry _geoLocationPoint2;

    /// <summary>
    /// Shared factories for building points that satisfy the setters: outdoor points use full
    /// double precision with the geographic SRID, and indoor points use single precision with the
    /// planar SRID.
    /// </summary>
    internal static GeometryFactory OutdoorFactory { get; } = new GeometryFactory(PrecisionModel.Floating.Value, Floor.GeographySrId);
    internal static GeometryFactory IndoorFactory { get; } = new GeometryFactory(PrecisionModel.FloatingSingle.Value, Floor.EuclideanSrId);

    [MaxLength(Floor.MaxNameLength)]
    public string Name { get; set; }

    /// <summary>
    /// FloorUniqueLevelValidator compares this value against other rows of the same building.
    /// </summary>
    public int FloorLevel { get; set; }

    /// <summary>
    ///     Whether the floor is set as default floor for data provider
    /// </summary>
    public bool IsDefault { get; set; }

    /// <summary>
    /// Specify reference to a building
    /// </summary>
    public Building Building { get; set; }

    public string Description { get; set; }

    /// <summary>
    ///     Specify  the position in top left corner of the floor plan
    /// </summary>
    public Geometry GeometryPoint1
    {
        get => _geometryPoint1;
        set
        {
            // Rejects any geometry with a dimension above a point's, such as a line or polygon; a
            // null value fails here with NullReferenceException, not ArgumentException.
            if (value.Dimension > Dimension.Point)
            {
                throw new ArgumentException("Incorrect dimension, point is expected", nameof(value));
            }

            // Empty points skip the SRID test, so the constructor's empty defaults stay valid; a
            // non-empty point in any other SRID throws.
            if (!value.IsEmpty && value.SRID != Floor.EuclideanSrId)
            {
                throw new ArgumentException($"Incorrect Reference System, {Floor.EuclideanSrId} expected.");
            }

            _geometryPoint1 = value;
        }
    }

    /// <summary>
    ///     Specify the geographical (GeoLocation) position in top left corner of the floor plan
    /// </summary>
    public Geometry GeoLocationPoint1
    {
        get => _geoLocationPoint1;
        set
        {
            if (value.Dimension > Dimension.Point)
            {
                throw new ArgumentException("Incorrect dimension, point is expected", nameof(value));
            }

            // These are the same checks as the planar setters, but the required SRID is the
            // geographic one, so indoor points cannot be stored here.
            if (!value.IsEmpty && value.SRID != Floor.GeographySrId)
            {
                throw new ArgumentException($"Incorrect Reference System {Floor.GeographySrId} expected.");
            }

            _geoLocationPoint1 = value;
        }
    }

    /// <summary>
    ///     Specify the position in bottom right corner of the floor plan
    /// </summary>
    public Geometry GeometryPoint2
    {
        get => _geometryPoint2;
        set
        {
            if (value.Dimension > Dimension.Point)
            {
                throw new ArgumentException("Incorrect dimension, point is expected", nameof(value));
            }

            if (!value.IsEmpty && value.SRID != Floor.EuclideanSrId)
            {
                throw new ArgumentException($"Incorrect Reference System, {Floor.EuclideanSrId} expected.");
            }

            _geometryPoint2 = value;
        }
    }

    /// <summary>
    ///     Specify the geographical (GeoLocation) position in bottom right corner of the floor plan
    /// </summary>
    public Geometry GeoLocationPoint2
    {
        get => _geoLocationPoint2;
        set
        {
            if (value.Dimension > Dimension.Point)
            {
                throw new ArgumentException("Incorrect dimension, point is expected", nameof(value));
            }

            if (!value.IsEmpty && value.SRID != Floor.GeographySrId)
            {
                throw new ArgumentException($"Incorrect Reference System, {Floor.GeographySrId} expected.");
            }

            _geoLocationPoint2 = value;
        }
    }

    public Guid LocationImageId { get; set; }

    /// <summary>
    /// This is nullable, so a row may have no provider; LocationImageId is a plain Guid and
    /// defaults to Guid.Empty.
    /// </summary>
    public Guid? DataProviderId { get; set; }

    [MaxLength(Floor.MaxIncomingIdLength)]
    public string IncomingId { get; set; }

    [MaxLength(Floor.MaxOutgoingIdLength)]
    public string OutgoingId { get; set; }

    public LocationDataModel()
    {
        _geometryPoint1 = Point.Empty;
        _geometryPoint2 = Point.Empty;
        _geoLocationPoint1 = Point.Empty;
        _geoLocationPoint2 = Point.Empty;
        Name = string.Empty;
        Building = new Building();
        Description = string.Empty;
    }
}
