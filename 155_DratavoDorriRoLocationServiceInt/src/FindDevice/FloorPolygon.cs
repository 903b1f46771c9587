/*
 * Serializes a floor as a GeoJSON Polygon with a single ring, built from the floor's two geo
 * reference points and two corners converted from its geometry points. The floor itself is kept
 * out of the JSON.
 */
using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;

internal record FloorPolygon(FloorWithTransformation Floor)
{
    [JsonIgnore]
    public FloorWithTransformation Floor { get; init; } = Floor;

    [JsonPropertyName("type")]
    public string Type => "Polygon";

    [JsonPropertyName("coordinates")]
    public double[][][] Coordinates => [GetLocationCoordinates()];
    private double[][] GetLocationCoordinates()
    {
        // If any of the four reference points is empty, the ring is empty, and the coordinates
        // serialize as [[]].
        if (Floor.GeoLocationPoint1.IsEmpty ||
            Floor.GeoLocationPoint2.IsEmpty ||
            Floor.GeometryPoint1.IsEmpty ||
            Floor.GeometryPoint2.IsEmpty)
        {
            return [];
        }

        var lowerLeft = ToGeoJsonPoint(Floor.GeoLocationPoint1);
        // Takes X from geometry point 1 and Y from geometry point 2 to form another corner, then
        // converts that corner to latitude and longitude.
        var lowerRight = ToGeoJsonPoint(Floor.Converter.ToGeoLocation(((float)Floor.GeometryPoint1.X, (float)Floor.GeometryPoint2.Y)));
        var topLeft = ToGeoJsonPoint(Floor.GeoLocationPoint2);
        var topRight = ToGeoJsonPoint(Floor.Converter.ToGeoLocation(((float)Floor.GeometryPoint2.X, (float)Floor.GeometryPoint1.Y)));

        // Repeating the first point closes the ring, as GeoJSON requires.
        return [lowerLeft, lowerRight, topLeft, topRight, lowerLeft];
    }

    private static double[] ToGeoJsonPoint(NetTopologySuite.Geometries.Point point) 
        => [point.X, point.Y];

    /// <summary>
    /// GeoJSON puts longitude first, so the latitude/longitude tuple is swapped.
    /// </summary>
    private static double[] ToGeoJsonPoint((double Latitude, double Longitude) point) 
        => [point.Longitude, point.Latitude];
}
