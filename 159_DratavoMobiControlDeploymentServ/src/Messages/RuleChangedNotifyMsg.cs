using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Rule change notifications are absorbed on this server with no processing.
    /// </summary>
    public sealed class RuleChangedNotifyMsg : DataTypes.Messages.RuleChangedNotifyMsg
    {
        #region Methods

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Should consume messages within DS
        }

        #endregion
    }
}
