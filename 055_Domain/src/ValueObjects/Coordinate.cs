namespace Domain.ValueObjects;

/// <summary>
/// Immutable map point whose public constructor rejects latitudes outside -90..90 and longitudes
/// outside -180..180.
/// </summary>
public record Coordinate
{
    /// <summary>
    /// Lets TryParse build a zero coordinate through the private init setters without the range
    /// checks.
    /// </summary>
    private Coordinate() { }
    public Coordinate(double latitude, double longitude)
    {
        if (latitude is > 90 or < -90)
            throw new ArgumentOutOfRangeException(nameof(latitude), latitude, "Latitude must be between -90 and +90");
        if (longitude is > 180 or < -180)
            throw new ArgumentOutOfRangeException(nameof(longitude), longitude,
                "Longitude must be between -180 and +180");
        Latitude = latitude;
        Longitude = longitude;
    }

    /// <summary>
    /// Seven decimals, invariant of culture, e.g. "51.5000000,-0.1200000".
    /// </summary>
    public override string ToString() => FormattableString.Invariant($"{Latitude:F7},{Longitude:F7}");

    /// <summary>
    /// Haversine great-circle distance in metres on a sphere of radius 6376500 m; the multiplier
    /// converts degrees to radians.
    /// </summary>
    public double DistanceTo(in Coordinate destination)
    {
        var latitude = Latitude * 0.017453292519943295;
        var destinationLatitude = destination.Latitude * 0.017453292519943295;
        var longitude = Longitude * 0.017453292519943295;
        var longDelta = (destination.Longitude * 0.017453292519943295) - longitude;
        var @as = Math.Pow(Math.Sin((destinationLatitude - latitude) / 2), 2) + (Math.Cos(latitude) * Math.Cos(destinationLatitude) * Math.Pow(Math.Sin(longDelta / 2), 2));
        var side = 2 * Math.Atan2(Math.Sqrt(@as), Math.Sqrt(1 - @as));
        return 6376500d * side;
    }

    /// <summary>
    /// Accepts "lat,lon" only; on any failure returns false and leaves a 0,0 coordinate in the out
    /// value.
    /// </summary>
    public static bool TryParse(string location, out Coordinate coordinate)
    {
        coordinate = new Coordinate
        {
            Latitude = 0d,
            Longitude = 0d
        };

        if (string.IsNullOrWhiteSpace(location))
            return false;

        // A culture using a comma as decimal separator would split the numbers apart, so such
        // input fails.
        string[] items = location.Split(',');
        if (items.Length != 2)
            return false;

        if (!double.TryParse(items[0], out var latitude))
            return false;

        if (!double.TryParse(items[1], out var longitude))
            return false;

        try
        {
            // Reuses the constructor's range checks so out-of-range values return false rather
            // than throwing.
            coordinate = new Coordinate(latitude, longitude);
        }
        catch (ArgumentOutOfRangeException)
        {
            // Latitude/Longitude check failed.
            return false;
        }
        return true;
    }

    public double Latitude { get; private init; }
    public double Longitude { get; private init; }
}
