/*
 * Holds a key and a client id, serialized as key and clientId, each starting as an empty string
 * rather than null.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

public class MapCredentials
{
    [JsonPropertyName("key")]
    public string Key { get; set; } = string.Empty!;

    [JsonPropertyName("clientId")]
    public string ClientId { get; set; } = string.Empty!;
}
