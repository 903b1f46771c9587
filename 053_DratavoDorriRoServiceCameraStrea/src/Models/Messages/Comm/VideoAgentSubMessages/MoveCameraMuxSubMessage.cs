/*
 * Sub-message for moving the camera of a stream, carrying the move type and the allowed moves.
 */
using System.Text.Json.Serialization;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;

public class MoveCameraMuxSubMessage : CameraMuxSubMessage
{
    /// <summary>
    /// A stream id of 0 is left out of the JSON and reads back as 0.
    /// </summary>
    [JsonPropertyName("stId")]
    public int StreamId { get; set; }

    [JsonPropertyName("moveType")]
    public CameraMoveType MoveType { get; set; }

    [JsonPropertyName("allowedMoves")]
    public CameraAllowedMoves AllowedMoves { get; set; }
}
