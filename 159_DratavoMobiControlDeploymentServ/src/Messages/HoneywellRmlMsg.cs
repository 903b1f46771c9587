/*
 * Keeps a scanner-management message type that is marked obsolete and whose processing step is
 * empty, so a received message is swallowed while code referring to the type still compiles.
 */
using System;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    [Obsolete("ReM scanner management is not supported anymore. Preserved to avoid breaking changes.")]
    public sealed class HoneywellRmlMsg : DataTypes.Messages.HoneywellRmlMsg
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
