/*
 * A minimal action type whose constructor fixes the inherited Action member, giving callers no
 * other data to supply.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents an action to instruct a device to check in
    /// </summary>
    public class CheckInAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckInAction"/> class.
        /// </summary>
        public CheckInAction()
        {
            // Only the class hierarchy can write Action.
            Action = DeviceAction.CheckIn;
        }
    }
}
