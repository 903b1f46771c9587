/*
 * Map service credentials, serialized to and from JSON as key and clientId. Fields missing from
 * the JSON stay empty strings.
 */
using System.Text.Json.Serialization;

namespace PRIDARA.WinUI.FindMyDevice.Models;

public record MapCredData
{
    [JsonPropertyName("key")]
    public string Key { get; set; } = string.Empty;

    [JsonPropertyName("clientId")]
    public string ClientId { get; set; } = string.Empty;
}
