using NetTopologySuite.Geometries;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;

internal static class GpsPolygonHelper
{
    /// <summary>
    /// Only the outer shell is written; holes are dropped. A null polygon gives one empty ring.
    /// </summary>
    public static double[][][] PolygonToGeoJson(Polygon? polygon) => [LinearRingToArray(polygon?.Shell)];

    public static Polygon PolygonFromCoordinates(double[][][] polygons)
    {
        // Missing or empty coordinates produce an empty polygon, still tagged with the zone SRID.
        if (polygons == null || polygons.Length == 0)
        {
            Polygon empty = Polygon.Empty;
            empty.SRID = GpsZone.GeographySrId;
            return empty;
        }

        // Only the first ring is read; any further rings (holes) are ignored.
        double[][] points = polygons[0];
        // A closed ring needs at least four positions, each exactly two values, with the first and
        // last equal.
        bool       valid  = points is { } && Array.TrueForAll(points, point => point?.Length == 2) && points.Length >= 4 && points[0][0].Equals(points[^1][0]) && points[0][1].Equals(points[^1][1]);
        if (!valid)
        {
            throw new FormatException("Invalid coordinates");
        }

        // Reverses the input array in place before the ring is built.
        AdjustOrientation(points);

        LinearRing? linearRing = new(points.Select(p => new Coordinate(p[0], p[1])).ToArray())
        {
            SRID = GpsZone.GeographySrId
        };

        return new Polygon(linearRing) { SRID = GpsZone.GeographySrId };
    }

    private static double[][] LinearRingToArray(LinearRing? points)
    {
        if (points == null || points.IsEmpty)
        {
            return [];
        }

        // Fewer than four points cannot form a closed ring.
        if (points.Count < 4)
        {
            throw new ArgumentOutOfRangeException(nameof(points), "Polygon shell must have at least 4 points");
        }

        double[][] coordinates = points.Coordinates.Select(point => new[] { point.X, point.Y }).ToArray();
        // Output rings are always counter-clockwise, whatever order the shell is stored in.
        if (!points.IsCCW)
        {
            Array.Reverse(coordinates);
        }

        return coordinates;
    }

    /// <summary>
    /// From https://stackoverflow.com/a/1165943/1481549
    /// Changes the coordinate order (clockwise vs counter clockwise) so the two-dimensional coordinates are treated as part
    /// of the Euclidean coordinate system
    /// </summary>
    private static void AdjustOrientation(double[][] points)
    {
        // The signed (shoelace) area of the whole closed ring decides the winding; a negative
        // area means clockwise. For (0,0),(1,0),(1,1),(0,0) the area is positive, so no reversal.
        double area = 0;
        for (int i = 0; i < points.Length - 1; i++)
        {
            area += points[i][0] * points[i+1][1] - points[i+1][0] * points[i][1];
        }

        if (area < 0)
        {
            // Change needed
            Array.Reverse(points);
        }
    }
}
