using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// File exchange messages are consumed here without any processing.
    /// </summary>
    public sealed class ExchangeFileMsg : DataTypes.Messages.ExchangeFileMsg
    {
        #region Methods

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Need to consume message within DS
        }

        #endregion
    }
}
