/*
 * Geometry in GeoJSON MultiPolygon shape: coordinates nest polygons, rings, positions and numbers,
 * and type defaults to MultiPolygon.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

public class MultiPolygonGeometry
{
    [JsonPropertyName("coordinates")]
    public double[][][][] Coordinates { get; set; }

    [JsonPropertyName("type")]
    public string Type { get; set; } = "MultiPolygon";

    public MultiPolygonGeometry(double[][][][] coordinates)
    {
        Coordinates = coordinates;
    }
}
