using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Directory requests arriving here are accepted and deliberately produce no response.
    /// </summary>
    public sealed class DirectoryRequestMsg : DataTypes.Messages.DirectoryRequestMsg
    {
        #region Methods

        #region Message Processing

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Should do nothing here...
        }

        #endregion

        #endregion
    }
}
