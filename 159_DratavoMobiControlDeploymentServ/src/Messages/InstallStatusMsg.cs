using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Install status messages are absorbed here with no processing on the server.
    /// </summary>
    public sealed class InstallStatusMsg : DataTypes.Messages.InstallStatusMsg
    {
        #region Methods

        #region Processing

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Should consume this message
        }

        #endregion

        #endregion
    }
}
