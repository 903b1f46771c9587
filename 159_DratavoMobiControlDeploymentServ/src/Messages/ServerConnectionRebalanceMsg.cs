/*
 * Accepts a connection-rebalance notice only over a link with no SSL error, and disconnects and
 * logs otherwise; an accepted notice is only logged, and nothing else happens in this handler.
 */
using System.Linq;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.Comm;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    public sealed class ServerConnectionRebalanceMsg : DataTypes.Messages.ServerConnectionRebalanceMsg
    {
        #region Methods

        public override void Process()
        {
            if (Connection.DataLink.SslError != Comm.SSLError.Success)
            {
                Connection.Disconnect();
                Log.Error("{0}: Trying to register manager from unauthorized connection.", Connection.DataLink);
                return;
            }
            Log.Event("{0}: ServerConnectionRebalanceMsg", Connection);
        }

        #endregion
    }
}
