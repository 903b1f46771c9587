/*
 * Requests an Mc instance by device ID and optional profile ID; GetMcInstanceResponse derives from
 * it and adds an mcId that is written even when 0.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// FindDevice/<see cref="GetMcInstanceRequest"/> request JSON body.
/// </summary>
public record GetMcInstanceRequest : FindDeviceBaseMessage
{
    private string _deviceId;
    private int? _clientProfileId;

    [JsonPropertyName("dId")]
    public string DeviceId { get => _deviceId; set => _deviceId = value; }

    [JsonPropertyName("profileId")]
    public int? ProfileId { get => _clientProfileId; set => _clientProfileId = value; }
}
