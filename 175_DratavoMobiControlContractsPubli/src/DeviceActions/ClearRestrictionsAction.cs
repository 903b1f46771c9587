/*
 * A parameterless action; constructing it is the only step needed, because the constructor sets
 * the DeviceAction value on the base class.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents removing all restrictions from device  
    /// </summary>
    public class ClearRestrictionsAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClearRestrictionsAction"/> class.
        /// </summary>
        public ClearRestrictionsAction()
        {
            // No public setter exists, so this value always holds.
            Action = DeviceAction.ClearRestrictions;
        }
    }
}
