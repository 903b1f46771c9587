/*
 * Holds no parameters; the type exists to carry one fixed DeviceAction value through ActionBase,
 * which is abstract and cannot be sent by itself.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents the Bypass Activation Lock action
    /// </summary>
    public class BypassActivationLockAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BypassActivationLockAction"/> class.
        /// </summary>
        public BypassActivationLockAction()
        {
            // This is assigned once, through the protected setter.
            Action = DeviceAction.BypassActivationLock;
        }
    }
}
