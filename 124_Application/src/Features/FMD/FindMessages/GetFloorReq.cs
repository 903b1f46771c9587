/*
 * A FindMessage request that names a device and a location image.
 */
using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

public record GetFloorReq : FindMessage
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }
    
    [JsonPropertyName("locImgId")]
    public string LocationImageId { get; set; }

    /// <summary>
    /// Empty defaults keep both strings non-null when their JSON keys are absent.
    /// </summary>
    public GetFloorReq()
    {
        DeviceId = string.Empty;
        LocationImageId = string.Empty;
    }
}
