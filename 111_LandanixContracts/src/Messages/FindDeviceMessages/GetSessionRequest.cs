/*
 * Sends a single device ID under dId to ask for sessions; unlike several sibling requests, the ID
 * starts null.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// FindDevice/<see cref="GetSessionRequest"/> request JSON body.
/// </summary>
public record GetSessionRequest : FindDeviceBaseMessage
{
    private string _deviceId;

    [JsonPropertyName("dId")]
    public string DeviceId { get => _deviceId; set => _deviceId = value; }
}
