/*
 * Overrides processing of content information messages with an empty body, so a received message
 * of this type is accepted and nothing further happens on the server.
 */
using System.Runtime.CompilerServices;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    public sealed class ContentInfoMsg : DataTypes.Messages.ContentInfoMsg
    {
        #region Overrides

        #region Message Processing

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Should do nothing here.
        }

        #endregion

        #endregion
    }
}
