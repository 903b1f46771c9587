/*
 * Immutable latitude and longitude pair. It is serialized through LatLngJsonConverter, so it is
 * written as a single comma-joined string.
 */
using System.Text.Json.Serialization;

namespace LiveView.Xds.Models;

[JsonConverter(typeof(LatLngJsonConverter))]
internal readonly struct LatLng
{
    public double Latitude { get; }

    public double Longitude { get; }

    public LatLng(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }
}
