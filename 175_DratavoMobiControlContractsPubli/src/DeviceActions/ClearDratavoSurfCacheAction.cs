/*
 * An action type with no fields of its own, so it serializes with only the DeviceAction value its
 * constructor assigns.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents the ClearDratavoSurfCache action.
    /// </summary>
    public class ClearDratavoSurfCacheAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClearDratavoSurfCacheAction"/> class.
        /// </summary>
        public ClearDratavoSurfCacheAction()
        {
            // This value cannot be changed from outside the hierarchy.
            Action = DeviceAction.ClearDratavoSurfCache;
        }
    }
}
