using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Device admin messages are absorbed on this server; no action follows from receiving them.
    /// </summary>
    public sealed class DeviceAdminMsg : DataTypes.Messages.DeviceAdminMsg
    {
        #region Methods

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Should consume this message
        }

        #endregion
    }
}
