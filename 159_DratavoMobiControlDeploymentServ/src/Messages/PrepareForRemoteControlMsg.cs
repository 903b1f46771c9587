using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Prepare-for-remote-control messages are consumed here without any processing.
    /// </summary>
    public sealed class PrepareForRemoteControlMsg : DataTypes.Messages.PrepareForRemoteControlMsg
    {
        #region Methods

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Should consume this message within DS
        }

        #endregion
    }
}
