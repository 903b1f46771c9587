using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Single-device script messages are consumed here without any processing.
    /// </summary>
    public sealed class SendScriptToDeviceMsg : DataTypes.Messages.SendScriptToDeviceMsg
    {
        #region Methods

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Should consume this message inside DS
        }

        #endregion
    }
}
