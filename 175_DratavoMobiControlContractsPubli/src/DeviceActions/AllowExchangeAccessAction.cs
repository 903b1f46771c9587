/*
 * Payload for a device action that takes no parameters; the type's only job is to carry its fixed
 * DeviceAction value.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents an action to allow exchange access
    /// </summary>
    public class AllowExchangeAccessAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AllowExchangeAccessAction"/> class.
        /// </summary>
        public AllowExchangeAccessAction()
        {
            // Action has a protected setter, so only this constructor can choose it.
            Action = DeviceAction.AllowExchangeAccess;
        }
    }
}
