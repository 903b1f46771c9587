/*
 * Flags for the six movements a camera permits, serialized to JSON. Each flag defaults to false,
 * so any direction left unset reads as not allowed.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;

public record CameraAllowedMoves
{
    [JsonPropertyName("left")]
    public bool Left { get; set; }

    [JsonPropertyName("up")]
    public bool Up { get; set; }

    [JsonPropertyName("right")]
    public bool Right { get; set; }

    [JsonPropertyName("down")]
    public bool Down { get; set; }

    [JsonPropertyName("zoomIn")]
    public bool ZoomIn { get; set; }

    [JsonPropertyName("zoomOut")]
    public bool ZoomOut { get; set; }
}
