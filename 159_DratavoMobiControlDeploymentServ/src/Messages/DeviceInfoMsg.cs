/*
 * Overrides processing of device information messages with an empty body, so a received message of
 * this type is consumed here and nothing else happens.
 */
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    public sealed class DeviceInfoMsg : DataTypes.Messages.DeviceInfoMsg
    {
        #region Overrides

        #region Message Processing

        public override void Process()
        {
            // Should consume this message, do not process

        }

        #endregion

        #endregion
    }
}
