/*
 * Asks FindDevice for a floor by device ID and location image ID; both default to empty strings,
 * and GetFloorResponse extends this record with the floor bytes.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// FindDevice/<see cref="GetFloorRequest"/> request JSON body.
/// </summary>
internal record GetFloorRequest : FindDeviceBaseMessage
{
    private string _deviceId = string.Empty;
    private string _locationImageId = string.Empty;

    [JsonPropertyName("dId")]
    public string DeviceId { get => _deviceId; set => _deviceId = value; }

    [JsonPropertyName("locImgId")]
    public string LocationImageId { get => _locationImageId; set => _locationImageId = value; }
}
