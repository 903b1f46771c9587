/*
 * Extends TrkStartResp with device data under "dev" and map credentials under "mapCred" in the
 * JSON payload.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

public record TrkStartDeviceInfoResp : TrkStartResp
{
    [JsonPropertyName("dev")]
    public DeviceData Device { get; set; }
    
    [JsonPropertyName("mapCred")]
    public MapCredData MapCred { get; set; }
    
}
