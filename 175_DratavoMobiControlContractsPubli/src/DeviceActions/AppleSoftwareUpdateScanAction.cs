/*
 * Another parameterless action: a caller picks this DeviceAction simply by constructing the type.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents the begin software update scanning on the device
    /// </summary>
    public class AppleSoftwareUpdateScanAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppleSoftwareUpdateScanAction"/> class.
        /// </summary>
        public AppleSoftwareUpdateScanAction()
        {
            // This is fixed at construction and cannot be written from outside the class
            // hierarchy.
            Action = DeviceAction.AppleSoftwareUpdateScan;
        }
    }
}
