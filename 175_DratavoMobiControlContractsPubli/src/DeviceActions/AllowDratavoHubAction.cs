/*
 * A parameterless device action whose constructor pins the inherited Action to a single
 * DeviceAction member.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Respresents the AllowDratavoHub action
    /// </summary>
    public class AllowDratavoHubAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AllowDratavoHubAction"/> class.
        /// </summary>
        public AllowDratavoHubAction() 
        {
            // This is set here because ActionBase exposes only a protected setter for Action.
            Action = DeviceAction.AllowDratavoHub;
        }
    }
}
