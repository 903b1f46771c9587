/*
 * Carries no data of its own; constructing it selects one DeviceAction member on ActionBase.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents the AllowDratavoSurf action.
    /// </summary>
    public class AllowDratavoSurfAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AllowDratavoSurfAction"/> class.
        /// </summary>
        public AllowDratavoSurfAction()
        {
            // Every instance reports the same Action, since no other member can change it.
            Action = DeviceAction.AllowDratavoSurf;
        }
    }
}
