/*
 * Carries only a DeviceAction chosen in its constructor, with no other fields for a caller to fill
 * in before sending.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents the ClearDratavoHubCache action
    /// </summary>
    public class ClearDratavoHubCacheAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClearDratavoHubCacheAction"/> class.
        /// </summary>
        public ClearDratavoHubCacheAction()
        {
            // This is set through ActionBase's protected setter.
            Action = DeviceAction.ClearDratavoHubCache;
        }
    }
}
