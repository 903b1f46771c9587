using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Client info messages are absorbed on this server without any further processing.
    /// </summary>
    public sealed class ClientInfoMsg : DataTypes.Messages.ClientInfoMsg
    {
        #region Methods

        #region Processing

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Need to consume message within DS
        }

        #endregion

        #endregion
    }
}
