/*
 * Groups an Xva instance's data, its comm connection and its server channel in one object.
 */
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.CommConnections.XcsServer.Database;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;

namespace Dratavo.DorriRo.Framework.CommConnections.XcsServer;

public class XvaConnectionContext
{
    public XvaInstanceData XvaInstanceData { get; set; }

    public ICommConnection CommConnection { get; set; }

    /// <summary>
    /// Init-only, so it is fixed once the object is built, unlike the two properties above.
    /// </summary>
    public IXvaServerChannel Channel { get; init; }
}
