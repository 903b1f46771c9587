/*
 * JSON model of a device that uses short wire names such as "nm" for Name and "msg" for Message.
 */
using System.Text.Json.Serialization;

namespace Application.Features.FMD.AbstractionLayer.Models;

public record Device
{
    [JsonPropertyName("id")]
    public required string Id { get; set; }
    [JsonPropertyName("nm")]
    public string Name { get; set; }
    [JsonPropertyName("msg")]
    public string Message { get; set; }
    [JsonPropertyName("rssi")]
    public short Rssi { get; set; }
    [JsonPropertyName("location")]
    public string Location { get; set; }
    [JsonPropertyName("isConnected")]
    public bool IsConnected { get; set; }
    [JsonPropertyName("bleDuration")]
    public int BleDuration { get; set; }

    /// <summary>
    /// Only Id has to be supplied. BleDuration defaults to 10, the strings default to empty, and
    /// Rssi and IsConnected keep 0 and false.
    /// </summary>
    public Device()
    {
        BleDuration = 10;
        Location = string.Empty;
        Message = string.Empty;
        Name = string.Empty;
    }
}
