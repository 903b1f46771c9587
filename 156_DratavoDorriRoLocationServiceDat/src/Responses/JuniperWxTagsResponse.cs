/*
 * Maps a Juniper wxtag JSON object by snake_case names into its id, site, name, type and guid
 * values. Name and Type default to empty, while Values stays null when it is absent.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

public sealed class JuniperWxTagsResponse
{
    [JsonPropertyName("values")]
    public Guid[] Values { get; init; }

    [JsonPropertyName("id")]
    public Guid Id { get; init; }

    [JsonPropertyName("site_id")]
    public Guid SiteId { get; init; }

    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("type")]
    public string Type { get; init; } = string.Empty;
}
