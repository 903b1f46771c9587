/*
 * Holds one access point as read from Aruba JSON. Identity and text fields are marked required, so
 * deserialization fails if any of them is missing. Latitude, longitude and the x and y position
 * are optional and default to zero when absent. Units comes back as text and is not parsed.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;

public sealed record ArubaAccessPoint
{
    [JsonPropertyName("ap_id")]
    public required string Id { get; init; }

    [JsonPropertyName("ap_name")]
    public required string Name { get; init; }

    [JsonPropertyName("ap_eth_mac")]
    public required string BaseMacAddress { get; init; }

    [JsonPropertyName("floor_id")]
    public required string FloorId { get; init; }

    [JsonPropertyName("serial_number")]
    public required string SerialNumber { get; init; }

    [JsonPropertyName("model")]
    public required string Model { get; init; }

    [JsonPropertyName("latitude")]
    public float Latitude { get; init; }

    [JsonPropertyName("longitude")]
    public float Longitude { get; init; }

    [JsonPropertyName("x")]
    public float X { get; init; }

    [JsonPropertyName("y")]
    public float Y { get; init; }

    [JsonPropertyName("units")]
    public required string Units { get; init; }
}
