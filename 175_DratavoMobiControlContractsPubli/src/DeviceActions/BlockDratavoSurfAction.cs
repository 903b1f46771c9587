/*
 * An action with no extra fields; constructing an instance is enough to select its DeviceAction
 * member, since ActionBase offers no public way to set it.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents blocking the use of the DRATAVO Surf application on a device
    /// </summary>
    public class BlockDratavoSurfAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlockDratavoSurfAction"/> class.
        /// </summary>
        public BlockDratavoSurfAction() 
        {
            // The value is fixed for every instance of this type.
            Action = DeviceAction.BlockDratavoSurf;
        }
    }
}
