using System;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Geometry;

/// <summary>
///     Represents one GPS coordinate, basically <see cref="Latitude" />
///     and <see cref="Longitude" /> tuple. Designed to be a part
///     of APIs with JSON serialization. Immutable, compares by value,
///     can be implicitly converted to / from <c>(double,double)</c>.
///     Supports an immutable instance <see cref="None" />, which encode
///     complete lack of any coordinates.
/// </summary>
public sealed record GpsCoordinate
{
    /// <summary>
    /// Equatorial radius of the WGS 84 ellipsoid in meters. Distances are computed on a sphere of
    /// this radius, so they come out slightly long compared with the true ellipsoid.
    /// </summary>
    private const double EarthRadius = 6378137d;

    /// <summary>
    ///     An immutable instance of <see cref="GpsCoordinate" /> encoding that location is unknown.
    /// </summary>
    public static GpsCoordinate None { get; } = new(double.NaN, double.NaN);

    /// <summary>
    ///     Initializes the coordinate.
    /// </summary>
    /// <param name="latitude">Latitude value.</param>
    /// <param name="longitude">Longitude value.</param>
    [JsonConstructor]
    public GpsCoordinate(double latitude, double longitude)
    {
        // A NaN or out-of-range component turns both components into NaN, so a half-valid
        // coordinate never exists. Record equality uses double.Equals, where NaN equals NaN, so
        // any rejected input compares equal to None.
        if (double.IsNaN(latitude) ||
            double.IsNaN(longitude) ||
            latitude is < -90d or > +90d ||
            longitude is < -180d or > +180d)
        {
            // Both components are cleared together so that IsFinite fails on either of them.
            Latitude = double.NaN;
            Longitude = double.NaN;
        }
        else
        {
            // The range bounds are inclusive: exactly ±90 and ±180 are kept as they are.
            Latitude = latitude;
            Longitude = longitude;
        }
    }

    /// <summary>
    ///     Initializes the coordinate.
    /// </summary>
    /// <param name="point">A tuple of <c>(latitude,longitude)</c>.</param>
    public GpsCoordinate((double latitude, double longitude) point)
        : this(point.latitude, point.longitude)
    {
    }

    /// <summary>
    ///     Gets geographic latitude.
    ///     Will be <see cref="double.NaN" /> if it is outside of <c>[-90..+90]</c>.
    /// </summary>
    public double Latitude { get; }

    /// <summary>
    ///     Gets geographic longitude.
    ///     Will be <see cref="double.NaN" /> if it is outside of <c>[-180..+180]</c>.
    /// </summary>
    public double Longitude { get; }

    /// <summary>
    ///     Gets <see langword="true" /> if both <see cref="Latitude" />
    ///     and <see cref="Longitude" /> are finite and within expected range;
    ///     <see langword="false" />, otherwise.
    /// </summary>
    [JsonIgnore]
    public bool IsFinite => double.IsFinite(Latitude) && double.IsFinite(Longitude);

    /// <summary>
    ///     Calculates distance in meters from this coordinate to some other.
    /// </summary>
    /// <param name="other">Coordinate to calculate distance to.</param>
    /// <remarks>
    ///     There are no checks if <paramref name="other" /> is <see cref="None" />
    ///     or just <see langword="null" />, so check it by yourself, or risk it
    ///     getting undefined / unreasonable results.
    /// </remarks>
    /// <returns>
    ///     The distance in meters (actually). Can be <see langword="0" />,
    ///     if points are the same or very close to. Will be <see cref="double.NaN" /> if
    ///     one or both coordinates are <see cref="None" />, or <see langword="null" />,
    ///     or not <see cref="IsFinite" />.
    /// </returns>
    public double DistanceTo(GpsCoordinate other) =>
        other is not null && IsFinite && other.IsFinite
            ? Distance(Latitude, Longitude, other.Latitude, other.Longitude)
            : double.NaN;

    /// <inheritdoc />
    public override string ToString() =>
        string.Join(",", Latitude.ToString("f6", CultureInfo.InvariantCulture), Longitude.ToString("f6", CultureInfo.InvariantCulture));

    /// <summary>
    ///     An implicit converter from <c>(double,double)</c> to <see cref="GpsCoordinate" />.
    /// </summary>
    /// <param name="point">A tuple of <c>(latitude,longitude)</c>.</param>
    /// <returns>A new instance of <see cref="GpsCoordinate" />.</returns>
    public static implicit operator GpsCoordinate((double latitude, double longitude) point) => new(point);

    /// <summary>
    ///     A deconstructor to <c>(double,double)</c> tuple from <see cref="GpsCoordinate" />.
    /// </summary>
    /// <param name="coordinate">A GPS coordinate to convert.</param>
    /// <returns>A tuple of <c>(latitude,longitude)</c>.</returns>
    public static implicit operator (double, double)(GpsCoordinate coordinate) =>
        (coordinate.Latitude, coordinate.Longitude);

    /// <summary>
    /// Haversine great-circle distance; inputs are in degrees. Example: 0,0 to 1,0 gives 6378137 *
    /// PI / 180, about 111319 m.
    /// </summary>
    private static double Distance(double latitudeA, double longitudeA, double latitudeB, double longitudeB)
    {
        var phiA = latitudeA * Math.PI / 180d;
        var phiB = latitudeB * Math.PI / 180d;
        // Dividing by 360 rather than 180 yields half the angular difference in radians, which the
        // haversine term needs.
        var sinHalfDeltaPhi = Math.Sin((latitudeB - latitudeA) * Math.PI / 360d);
        var sinHalfDeltaLambda = Math.Sin((longitudeB - longitudeA) * Math.PI / 360d);
        var a = sinHalfDeltaPhi * sinHalfDeltaPhi +
                Math.Cos(phiA) * Math.Cos(phiB) * sinHalfDeltaLambda * sinHalfDeltaLambda;
        // The atan2 form stays accurate for both very close and nearly antipodal points, where an
        // acos-based formula loses precision.
        return EarthRadius * 2d * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1d - a));
    }
}
