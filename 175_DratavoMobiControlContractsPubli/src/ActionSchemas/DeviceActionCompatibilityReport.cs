using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.ActionSchemas
{
    /// <summary>
    /// Evaluation of the desired action over a batch of selected devices.
    /// This can be used to make decision before executing the action.
    /// </summary>
    public class DeviceActionCompatibilityReport
    {
        /// <summary>
        /// A set of items describing incompatability grouped by reason.
        /// Each item contains count of the incompatible devices in this category.
        /// </summary>
        public IEnumerable<DeviceActionIncompatibilityItem> Incompatible { get; set; }

        /// <summary>
        /// A set of devices that are not accessible by current user.
        /// </summary>
        public IEnumerable<string> ActionPermissionDenied { get; set; }

        /// <summary>
        /// A set of compatible and accessible device identities that was passed to evaluation.
        /// </summary>
        public IEnumerable<string> CompatibleAccessibleDevices { get; set; }

        /// <summary>
        /// Total number of incompatible or non-accessible devices.
        /// </summary>
        public int TotalIncompatibleOrNotPermitted { get; set; }
    }
}
