using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

/// <summary>
/// Reply to a location refresh. The "h" fields carry the hunting device's own position, and the
/// others echo the lost device's position from the request. Every field defaults to an empty
/// string, so an absent position serializes as "" rather than null.
/// </summary>
internal record TrkStartLocationResp : TrkStartResp
{
    [JsonPropertyName("hloc")] public string HuntingDeviceLocation { get; set; } = string.Empty;

    [JsonPropertyName("hflId")] public string HuntingDeviceFloorId { get; set; } = string.Empty;

    [JsonPropertyName("hlocImgId")] public string HuntingDeviceFloorImageId { get; set; } = string.Empty;

    [JsonPropertyName("dloc")] public string DeviceLocation { get; set; } = string.Empty;

    [JsonPropertyName("flId")] public string DeviceFloorId { get; set; } = string.Empty;

    [JsonPropertyName("locImgId")] public string DeviceFloorImageId { get; set; } = string.Empty;
}
