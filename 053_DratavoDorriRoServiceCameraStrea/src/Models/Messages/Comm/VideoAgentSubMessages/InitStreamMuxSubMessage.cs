/*
 * Sub-message that sets up a stream on a device, carrying the device id, parameters, stream id,
 * setup events, a last flag and the video encoding.
 */
using System.Text.Json.Serialization;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;

public class InitStreamMuxSubMessage : CameraMuxSubMessage
{
    [JsonPropertyName("dId")]
    public Guid DeviceId { get; set; }

    [JsonPropertyName("params")]
    public StreamParameters StreamParameters { get; set; }

    [JsonPropertyName("stId")]
    public int StreamId { get; set; }
        
    [JsonPropertyName("events")]
    public List<StreamSetupEvent> Events { get; set; }
        
    /// <summary>
    /// Because default values are omitted, false is never written, and a missing last field reads
    /// back as false.
    /// </summary>
    [JsonPropertyName("last")]
    public bool Last { get; set; }

    [JsonPropertyName("enc")]
    public FrameEncoding VideoEncoding { get; set; }
}
