/*
 * Extends the protocol's server connection manager so that its environment defaults to the running
 * server. It adds a check that reconnects a service channel proxy to a given server when the
 * proxy's link is down.
 */
using Dratavo.Comm;

namespace Dratavo.MobiControl.DeploymentServer
{
    public class ServerConnectionManager : Comm.Protocol.ServerConnectionManager
    {
        #region Constructors

        public ServerConnectionManager()
            : base(Server.Instance)
        {
        }

        public ServerConnectionManager(CommEnvironment environment)
            : base(environment)
        {
        }

        #endregion

        /// <summary>
        /// Returns false for anything that is not a proxy. A connected proxy is left unchanged;
        /// otherwise its connection is replaced from GetConnection(serverId), and the result is
        /// true only if the new link reports connected.
        /// </summary>
        public bool EnsureChannelIsConnected(object channel, int serverId)
        {
            var proxy = channel as Dratavo.MobiControl.DataTypes.ServiceChannelFactory.Proxy;
            if (proxy != null)
            {
                bool? isConnected = proxy.Connection?.DataLink?.IsConnected;
                if (isConnected == true)
                {
                    return true;
                }

                proxy.Connection = this.GetConnection(serverId);
                isConnected = proxy.Connection?.DataLink?.IsConnected;
                return isConnected == true;
            }
            return false;
        }
    }
}
