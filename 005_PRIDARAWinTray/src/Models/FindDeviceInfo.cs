/*
 * Record for one device's find data, read from and written to JSON under short property names; the
 * three required strings must be set in code, and System.Text.Json rejects input missing them.
 */
using System.Text.Json.Serialization;

namespace PRIDARA.WinTray.Models;

public record FindDeviceInfo
{
    [JsonPropertyName("dId")]
    public required string DeviceId { get; set; }
    [JsonPropertyName("nm")]
    public required string DeviceName { get; set; }
    [JsonPropertyName("grp")]
    public required string Group { get; set; }
    /// <summary>
    /// Defaults to an empty string, but an explicit JSON null replaces it with null.
    /// </summary>
    [JsonPropertyName("loc")]
    public string? LastLocation { get; set; } = string.Empty;
    [JsonPropertyName("t")]
    public double TimeStamp { get; set; }

    [JsonPropertyName("dist")]
    public double? Distance { get; set; }
}
