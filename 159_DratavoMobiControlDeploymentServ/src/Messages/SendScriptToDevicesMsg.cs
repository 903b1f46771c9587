using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Multi-device script messages are absorbed here with no processing on the server.
    /// </summary>
    public sealed class SendScriptToDevicesMsg : DataTypes.Messages.SendScriptToDevicesMsg
    {
        #region Methods

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Should consume this inside DS
        }

        #endregion
    }
}
