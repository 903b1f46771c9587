using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Messages addressed to devices are consumed here rather than processed by this server.
    /// </summary>
    public sealed class SendMessageToDevicesMsg : DataTypes.Messages.SendMessageToDevicesMsg
    {
        #region Methods

        /// <summary>
        /// Processes a received message.
        /// </summary>
        public override void Process()
        {
            // Should consume this message
        }

        #endregion
    }
}
