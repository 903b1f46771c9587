using System.Text.Json.Serialization;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;

/// <summary>
/// Asks to start playing a prepared stream; the answer carries the setup events.
/// </summary>
public class PlayStreamMuxSubMessage : CameraMuxSubMessage
{
    [JsonPropertyName("stId")]
    public int StreamId { get; set; }

    [JsonPropertyName("events")]
    public List<StreamSetupEvent> Events { get; set; }

    [JsonPropertyName("last")]
    public bool Last { get; set; }
}
