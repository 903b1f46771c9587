using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Alert messages are absorbed here and produce no action on this server.
    /// </summary>
    public sealed class AlertMsg : DataTypes.Messages.AlertMsg
    {
        #region Overrides

        #region Message Processing

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Need to consume message within DS
        }

        #endregion

        #endregion
    }
}
