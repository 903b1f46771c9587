using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Remote-control log messages received here are consumed and produce no action.
    /// </summary>
    public sealed class RemoteControlLogMsg : DataTypes.Messages.RemoteControlLogMsg
    {
        #region Methods

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Should do nothing.
        }

        #endregion
    }
}
