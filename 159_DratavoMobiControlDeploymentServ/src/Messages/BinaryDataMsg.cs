using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Binary data messages arriving here are accepted and deliberately ignored.
    /// </summary>
    public sealed class BinaryDataMsg : DataTypes.Messages.BinaryDataMsg
    {
        #region Methods

        #region Processing

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Need do nothing here
        }

        #endregion

        #endregion
    }
}
