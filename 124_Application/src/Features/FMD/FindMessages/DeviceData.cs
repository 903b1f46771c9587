/*
 * Maps a device-state JSON object with short keys, such as "conn" or "batt", onto readable
 * properties, with nested records for floor, battery, Wi-Fi and cellular details.
 */
using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;
    
public record DeviceData
{
    [JsonPropertyName("conn")]
    public int ConnectionStatus { get; set; }
    
    [JsonPropertyName("loc")]
    public string LastLocation { get; set; } = string.Empty;
    
    [JsonPropertyName("addr")]
    public string Address { get; set; } = string.Empty;
    
    [JsonPropertyName("mfg")]
    public string Manufacturer { get; set; } = string.Empty;
    
    [JsonPropertyName("model")]
    public string Model { get; set; } = string.Empty;
    
    [JsonPropertyName("floor")]
    public FloorData Floor { get; set; }
    
    /// <summary>
    /// Defaults to the current Unix time in seconds at construction, so a payload without "t" keeps
    /// that value.
    /// </summary>
    [JsonPropertyName("t")]
    public double TimeStamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    
    [JsonPropertyName("batt")]
    public BatteryData Battery { get; set; }
    
    [JsonPropertyName("wifi")]
    public WifiData Wifi { get; set; }
    
    [JsonPropertyName("cell")]
    public CellularData Cellular { get; set; }

    /// <summary>
    /// Init-only, so it can be set only when the record is created or deserialized.
    /// </summary>
    [JsonPropertyName("mac")] 
    public string Mac { get; init; } = string.Empty;
}
