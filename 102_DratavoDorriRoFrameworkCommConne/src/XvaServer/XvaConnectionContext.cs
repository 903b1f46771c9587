/*
 * Groups an XvaInstanceData, a comm connection and a server channel into one object that can be
 * passed around.
 */
namespace Dratavo.DorriRo.Framework.CommConnections.XvaServer;

using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Database;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;

public class XvaConnectionContext
{
    public XvaInstanceData XvaInstanceData { get; set; }
    public ICommConnection CommConnection { get; set; }
    /// <summary>
    /// Init-only, so the channel is fixed once the object is created, while the two properties
    /// above can be reassigned later.
    /// </summary>
    public IXvaServerChannel Channel { get; init; }
}
