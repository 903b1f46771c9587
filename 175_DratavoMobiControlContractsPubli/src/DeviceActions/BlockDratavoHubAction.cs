/*
 * A parameterless action whose identity lives entirely in the DeviceAction value that the
 * constructor sets on the base class.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents the BlockDratavoHub action
    /// </summary>
    public class BlockDratavoHubAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlockDratavoHubAction"/> class.
        /// </summary>
        public BlockDratavoHubAction()
        {
            // The setter is protected, so callers cannot change this.
            Action = DeviceAction.BlockDratavoHub;
        }
    }
}
