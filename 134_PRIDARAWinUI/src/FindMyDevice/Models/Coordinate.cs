/*
 * Holds a latitude/longitude pair that is range-checked on construction, written to and parsed
 * from a "lat,long" invariant-culture string, and compared with the haversine formula. ToString
 * writes seven decimals, which TryParse reads back, so a value round-trips to that precision.
 */
using System.Globalization;

namespace PRIDARA.WinUI.FindMyDevice.Models;

public record Coordinate
{
    public double Latitude { get; private init; }
    public double Longitude { get; private init; }

    /// <summary>
    /// Lets TryParse build a placeholder through the private init setters without the range check.
    /// </summary>
    private Coordinate() { }

    public Coordinate(double latitude, double longitude)
    {
        // Bounds are inclusive, so exactly 90 or -90 is accepted.
        if (latitude is > 90 or < (-90))
            throw new ArgumentOutOfRangeException(
                nameof(latitude),
                latitude,
                "Latitude must be between -90 and +90"
            );

        if (longitude is > 180 or < (-180))
            throw new ArgumentOutOfRangeException(
                nameof(longitude),
                longitude,
                "Longitude must be between -180 and +180"
            );

        Latitude = latitude;
        Longitude = longitude;
    }

    public override string ToString()
    {
        return FormattableString.Invariant($"{Latitude:F7},{Longitude:F7}");
    }

    public double DistanceTo(ref Coordinate destination)
    {
        double startLatRad = Latitude * 0.017453292519943295; // (Math.PI / 180.0)
        double endLatRad = destination.Latitude * 0.017453292519943295; // (Math.PI / 180.0)
        double startLongRad = Longitude * 0.017453292519943295; // (Math.PI / 180.0)
        // Despite its name this holds the longitude difference in radians, not the end longitude.
        double endLongRad =
            destination.Longitude * 0.017453292519943295 - // (Math.PI / 180.0)
            startLongRad;

        double a =
            Math.Pow(Math.Sin((endLatRad - startLatRad) / 2), 2)
            + Math.Cos(startLatRad) * Math.Cos(endLatRad) * Math.Pow(Math.Sin(endLongRad / 2), 2);

        // The central angle is scaled by 6.3765E6, so the result is in that radius's units;
        // identical points give a = 0 and a distance of 0.
        return 6.3765E6 * (2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
    }

    public static bool TryParse(string location, out Coordinate coordinate)
    {
        // Every false return leaves the out value as this (0,0) placeholder.
        coordinate = new() { Latitude = 0, Longitude = 0 };
        if (string.IsNullOrWhiteSpace(location))
            return false;

        // Exactly one comma is required: "12.5,-3.25" gives 12.5 and -3.25, while "1,2,3" fails.
        string[] parts = location.Split(',');
        if (parts.Length != 2)
            return false;

        // Uses the invariant culture, so the decimal separator is always a dot.
        if (!double.TryParse(parts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double latitude) || !double.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double longitude))
            return false;

        // Out-of-range values return false.
        if (latitude is > 90 or < (-90) || longitude is > 180 or < (-180))
            return false;
        coordinate = new(latitude, longitude);
        return true;
    }
}
