/*
 * Defines the incoming network-test message: a device id plus a list of speed-test entries, each
 * giving a type, count, destination and size under short JSON keys.
 */
using System.Text.Json.Serialization;

namespace Application.Features.LiveView.Contracts.Incoming;

public record LvNetTest : LvMessage
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }
    
    [JsonPropertyName("spdTst")]
    public List<SpeedTestMessage> SpeedTestMessages { get; set; }
    
    /// <summary>
    /// Empty defaults keep both properties non-null when the JSON omits them.
    /// </summary>
    public LvNetTest()
    {
        DeviceId = string.Empty;
        SpeedTestMessages = [];
    }
}

public record SpeedTestMessage
{
    [JsonPropertyName("typ")]
    public string Type { get; set; }
    
    [JsonPropertyName("cnt")]
    public int Count { get; set; }
    
    [JsonPropertyName("dst")]
    public string Destination { get; set; }
    
    [JsonPropertyName("siz")]
    public int Size { get; set; }
    
    /// <summary>
    /// Same defaults for the two strings; Count and Size stay 0 if absent.
    /// </summary>
    public SpeedTestMessage()
    {
        Type = "";
        Destination = "";
    }
}
