/*
 * JSON message shapes for asking about a given list of nearby devices, keyed by compact property
 * names.
 */
using System.Text.Json.Serialization;


namespace Landanix.Contracts.Messages.FindDeviceMessages
{
public record NearbyDeviceInfoRequest : FindDeviceBaseMessage
{
    [JsonPropertyName("dId")]
    public string? DeviceId { get; set; }

    [JsonPropertyName("devLst")]
    public string[]? DeviceList { get; set; }
}

/// <summary>
/// Inherits the request, so a response also carries dId and devLst besides devInfo.
/// </summary>
public record NearbyDeviceInfoResponse : NearbyDeviceInfoRequest
{
    [JsonPropertyName("devInfo")]
    public NearbyDeviceData[]? DeviceInfo { get; set; }
}
}
