/*
 * Internal find message that asks for a device search by device id, config id and search text; the
 * constructor sets all three to empty strings so unset values serialize as empty text rather than
 * null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

internal record DeviceSearch : FindMessage
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }
    [JsonPropertyName("configId")]
    public string ConfigId { get; set; }
    [JsonPropertyName("search")]
    public string SearchText { get; set; }
    public DeviceSearch()
    {
        DeviceId = string.Empty;
        ConfigId = string.Empty;
        SearchText = string.Empty;
    }
}
