using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// File info messages reaching this server are consumed without further action.
    /// </summary>
    public sealed class FileInfoMsg : DataTypes.Messages.FileInfoMsg
    {
        #region Methods

        /// <summary>
        /// Processes a received message.
        /// </summary>
        public override void Process()
        {
            // Should consume this message
        }
    }

        #endregion
}
