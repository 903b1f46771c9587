/*
 * Sub-message carrying an XVA id under xvaId and the list of found cameras under cLst.
 */
using System.Text.Json.Serialization;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;

public class DiscoverDevicesMuxSubMessage : CameraMuxSubMessage
{
    [JsonPropertyName("xvaId")]
    public int XvaId { get; init; }

    [JsonPropertyName("cLst")]
    public List<CameraInfo> DiscoveredCameras { get; set; }
}
