/*
 * Carries a device's id, name, message, signal strength, location text, connection flag and BLE
 * duration under the short JSON names given.
 */
using System.Text.Json.Serialization;

namespace PRIDARA.WinUI.FindMyDevice.Models;

public record Device
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("nm")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("msg")]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Rssi is a short, so a JSON number outside its range fails deserialization.
    /// </summary>
    [JsonPropertyName("rssi")]
    public short Rssi { get; set; } = 0;

    [JsonPropertyName("location")]
    public string Location { get; set; } = string.Empty;

    [JsonPropertyName("isConnected")]
    public bool IsConnected { get; set; } = false;

    [JsonPropertyName("bleDuration")]
    public int BleDurationInMins { get; set; } = 0;
}
