/*
 * Defines the lifecycle of a comm server: start from a CommServerConfig, stop, expose the
 * underlying Server, and report closed connections.
 */
using System;
using Dratavo.Comm;
using Dratavo.MobiControl.DeploymentServer;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    public interface ICommServer
    {
        void Start(CommServerConfig config);

        void Stop();

        Server Server { get; }

        event EventHandler<IConnection> OnConnectionClosed;
    }
}
