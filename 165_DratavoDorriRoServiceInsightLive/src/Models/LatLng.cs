/*
 * An immutable latitude/longitude pair whose JSON names are shortened to lat and lng.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

internal readonly struct LatLng
{
    public LatLng(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }
    [JsonPropertyName("lat")]
    public double Latitude { get; }

    [JsonPropertyName("lng")]
    public double Longitude { get; }
}
