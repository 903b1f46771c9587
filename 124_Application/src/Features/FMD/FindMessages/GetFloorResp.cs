/*
 * A FindMessage response carrying a floor image string under the JSON key "floor".
 */
namespace Application.Features.FMD.FindMessages;

using System.Text.Json.Serialization;

public record GetFloorResp : FindMessage
{
    [JsonPropertyName("floor")]
    public string FloorImage { get; set; }
    
    public GetFloorResp()
    {
        FloorImage = string.Empty;
    }
}
