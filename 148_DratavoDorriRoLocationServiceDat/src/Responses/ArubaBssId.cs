/*
 * Pairs a network name with its BSSID MAC address as read from Aruba JSON.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;

public sealed record ArubaBssId
{
    [JsonPropertyName("essid")]
    public required string Ssid { get; init; }

    [JsonPropertyName("macaddr")]
    public required string BssId { get; init; }
}
