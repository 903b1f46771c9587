/*
 * Response message that lists found devices, each with an id, a name and an integer IsHunted
 * value; the list starts empty, so a response with no entries serializes as an empty array.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

public record DeviceSearchResp : FindMessage
{
    [JsonPropertyName("deviceInfoLst")]
    public List<DeviceInfo> Devices { get; set; } = [];
}

public record DeviceInfo
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; } = string.Empty;
    [JsonPropertyName("dName")]
    public string DeviceName { get; set; } = string.Empty;
    [JsonPropertyName("isHunted")]
    public int IsHunted { get; set; }
}
