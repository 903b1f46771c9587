/*
 * Maps a Juniper WLAN JSON object through System.Text.Json, matching the snake_case property
 * names. String fields default to empty when they are absent. Bands is marked required, so object
 * initializers must set it. The tag and access point id lists have no initializer and stay null
 * when they are missing.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

public sealed record JuniperWlansResponse
{
    [JsonPropertyName("ssid")]
    public string Ssid { get; init; } = string.Empty;

    [JsonPropertyName("bands")]
    public required List<string> Bands { get; init; }

    [JsonPropertyName("wxtag_ids")]
    public List<Guid> WxTagIds { get; init; }

    [JsonPropertyName("ap_ids")]
    public List<Guid> ApIds { get; init; }

    [JsonPropertyName("apply_to")]
    public string ApplyTo { get; init; } = string.Empty;

    [JsonPropertyName("id")]
    public Guid Id { get; init; }

    [JsonPropertyName("site_id")]
    public Guid SiteId { get; init; }
}
