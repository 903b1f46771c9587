using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// File block messages are absorbed by this server and not acted on.
    /// </summary>
    public sealed class FileBlockMsg : DataTypes.Messages.FileBlockMsg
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
