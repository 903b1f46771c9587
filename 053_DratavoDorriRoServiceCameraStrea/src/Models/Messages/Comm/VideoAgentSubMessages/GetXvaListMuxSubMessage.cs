/*
 * Sub-message carrying XVA instances under xvaLst. An empty list is still written, since only null
 * is omitted.
 */
using System.Text.Json.Serialization;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;

public class GetXvaListMuxSubMessage : CameraMuxSubMessage
{
    [JsonPropertyName("xvaLst")]
    public IEnumerable<XvaInstance> XvaList { get; set; }
}
