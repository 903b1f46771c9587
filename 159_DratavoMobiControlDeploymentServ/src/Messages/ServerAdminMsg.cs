/*
 * Handles an administrative command from a manager connection. A link that reported any SSL error
 * is disconnected and logged, and otherwise a check-in command registers the connection with the
 * server as a new manager context.
 */
using System.Linq;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    public sealed class ServerAdminMsg : DataTypes.Messages.ServerAdminMsg
    {
        #region Overrides

        #region Message Processing

        /// <summary>
        /// Processes received message...
        /// </summary>
        public override void Process()
        {
            // Disconnecting comes first, and the early return keeps any command from being acted
            // on over such a link.
            if (Connection.DataLink.SslError != SSLError.Success)
            {
                Connection.Disconnect();
                Log.Error("{0}: Trying to register manager from unauthorized connection.", Connection.DataLink);
                return;
            }
            Log.Event("{0}: ServerAdminMsg: {1}", Connection, Command);
            // Only check-in has an effect; every other command is only logged.
            if (Command == ServerAdminType.CheckIn)
            {
                Log.Event("{0}: Manager check-in.", Connection);
                Server.Instance.Managers.Add(new ManagerContext(Connection));
            }
        }

        #endregion

        #endregion
    }
}
