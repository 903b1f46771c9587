/*
 * Sub-message naming the stream to stop by its id under stId.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;

public class StopStreamMuxSubMessage : CameraMuxSubMessage
{
    [JsonPropertyName("stId")]
    public int StreamId { get; set; }
}
