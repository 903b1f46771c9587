/*
 * A parameterless action whose constructor fixes the DeviceAction value on the abstract base, so
 * no other input is needed.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents an action that disables Lost Mode on a device
    /// </summary>
    public class DisableLostModeAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DisableLostModeAction"/> class.
        /// </summary>
        public DisableLostModeAction()
        {
            // This is the only assignment for this type, through the protected setter.
            Action = DeviceAction.DisableLostMode;
        }
    }
}
