using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

public class WifiData
{
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [JsonPropertyName("sig")]
    public int Signal { get; set; }

    [JsonPropertyName("ssid")]
    public string Ssid { get; set; }

    [JsonPropertyName("bssid")]
    public string Bssid { get; set; }

    [JsonPropertyName("publicIp")]
    public string PublicIP { get; set; }

    [JsonPropertyName("internalIp")]
    public string InternalIP { get; set; }
}
