using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

/// <summary>
/// Locator request. The dId, hdId and cmd JSON names match TrkStartResp so replies can echo them.
/// BleAutoOff is 0 when the request omits it.
/// </summary>
public partial record TrkStartReq : FindMessage
{
    [JsonPropertyName("dId")] public required string DeviceId { get; set; }

    [JsonPropertyName("hdId")] public required string HuntingDeviceId { get; set; }

    [JsonPropertyName("bleAutoOff")] public int BleAutoOff { get; set; } = 0;

    [JsonPropertyName("cmd")] public required int Command { get; set; }
}
