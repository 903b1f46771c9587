/*
 * Holds what XdsConnectionManager stores for each connected server: the server ID looked up from
 * the connection's DataLink, the connection itself, and the client channel created on it for
 * calling that server.
 */
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;

namespace Dratavo.DorriRo.VideoAgent.Comm.Client
{
    public sealed class XdsConnectionContext
    {
        public XdsConnectionContext(int commServerId, ICommConnection commConnection, IXvaClientChannel channel)
        {
            CommServerId = commServerId;
            CommConnection = commConnection;
            Channel = channel;
        }

        public int CommServerId { get; set; }

        public ICommConnection CommConnection { get; set; }

        public IXvaClientChannel Channel { get; set; }
    }
}
