/*
 * The concrete type to place in BulkDeviceAction.ActionInfo, which needs a subclass because
 * ActionBase is abstract; it carries only its DeviceAction.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents an action to disallow the exchange access
    /// </summary>
    public class BlockExchangeAccessAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlockExchangeAccessAction"/> class.
        /// </summary>
        public BlockExchangeAccessAction()
        {
            // This is the only write to Action for this type.
            Action = DeviceAction.BlockExchangeAccess;
        }
    }
}
