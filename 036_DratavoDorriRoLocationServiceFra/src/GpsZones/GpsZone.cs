/*
 * GpsZone adds polygon geometry to the basic zone fields and reads and writes JSON through
 * GpsZoneJsonConverter. GeographySrId is the spatial reference id that the helper stamps on each
 * polygon it builds.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using NetTopologySuite.Geometries;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;

[JsonConverter(typeof(GpsZoneJsonConverter))]
public sealed record GpsZone : GpsZoneBasic, IEquatable<GpsZone>
{
    public const int MaxNameLength   = 250;
    public const int GeographySrId   = 4326;

    [Required] public Polygon Points { get; set; } = Polygon.Empty;

    [JsonConstructor]
    public GpsZone()
    {
    }

    /// <summary>
    /// The converter's Read builds zones through this constructor. It copies fields from basic one
    /// by one, so a field added to the base record is lost unless it is copied here too.
    /// </summary>
    public GpsZone(GpsZoneBasic basic, Polygon points)
    {
        ArgumentNullException.ThrowIfNull(basic);
        ArgumentNullException.ThrowIfNull(points);

        Id          = basic.Id;
        ModifiedBy  = basic.ModifiedBy;
        CreatedBy   = basic.CreatedBy;
        CreatedDate = basic.CreatedDate;
        ValidFrom   = basic.ValidFrom;

        Name           = basic.Name;
        McInstanceId   = basic.McInstanceId;
        Color          = basic.Color;
        Area           = basic.Area;

        Points         = points;
    }
}
