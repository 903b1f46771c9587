using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Device notifications reaching this server are consumed with no processing.
    /// </summary>
    public sealed class DeviceNotifyMsg : DataTypes.Messages.DeviceNotifyMsg
    {
        #region Methods

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Need to consume message within DS
        }

        #endregion
    }
}
