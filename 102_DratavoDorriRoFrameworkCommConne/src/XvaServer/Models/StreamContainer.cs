/*
 * Pairs an Mp4 container with its stream id and the Guid of its agent.
 */
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.Framework.CommConnections.XvaServer.Models;

public class StreamContainer
{
    public int StreamId { get; set; }
    public Mp4Container Container { get; set; }
    public Guid XvaId { get; set; }
}
