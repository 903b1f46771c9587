using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// Location messages reaching this server are consumed and produce no effect.
    /// </summary>
    public sealed class LbsMsg : DataTypes.Messages.LbsMsg
    {
        #region Methods

        /// <summary>
        /// Need to consume message within DS
        /// </summary>
        public override void Process()
        {
            // Should consume within DS
        }

        #endregion
    }
}
