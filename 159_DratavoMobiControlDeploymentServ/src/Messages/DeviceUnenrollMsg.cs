using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Unenroll messages received here are consumed and produce no effect.
    /// </summary>
    public sealed class DeviceUnenrollMsg : DataTypes.Messages.DeviceUnenrollMsg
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
