/*
 * Gives device registration messages an empty processing step, so any received registration
 * message is consumed without effect on the server.
 */
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    public sealed class DeviceRegistrationMsg : DataTypes.Messages.DeviceRegistrationMsg
    {
        #region Methods

        public override void Process()
        {
            // Should consume this message inside DS
        }

        #endregion
    }
}
