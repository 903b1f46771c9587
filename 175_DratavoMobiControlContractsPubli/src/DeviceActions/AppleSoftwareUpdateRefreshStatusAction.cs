/*
 * A parameterless action type identified solely by the DeviceAction value that its constructor
 * assigns.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents the refresh software update status action
    /// </summary>
    public class AppleSoftwareUpdateRefreshStatusAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppleSoftwareUpdateRefreshStatusAction"/> class.
        /// </summary>
        public AppleSoftwareUpdateRefreshStatusAction()
        {
            // Because the setter on ActionBase is protected, this assignment is the only place
            // where the value is chosen for this type.
            Action = DeviceAction.AppleSoftwareUpdateRefreshStatus;
        }
    }
}
