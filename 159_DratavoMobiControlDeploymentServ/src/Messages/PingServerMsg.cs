/*
 * Answers a ping: a received message that is a request, not a response, gets a fixed server name
 * set on itself and is sent back as the reply on its own connection.
 */
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    public sealed class PingServerMsg : DataTypes.Messages.PingServerMsg
    {
        #region Methods

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            if (!IsResponse)
            {
                ServerName = "Test";
                Connection.SendReply(this);
            }
        }

        #endregion
    }
}
