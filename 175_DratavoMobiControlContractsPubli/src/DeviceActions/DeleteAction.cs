/*
 * An action that adds one option to its fixed DeviceAction: RevokeCertificates, which keeps the
 * bool default of false when a request leaves it out.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents the Delete action, used to instruct a device to remove all content placed on it by MobiControl
    /// </summary>
    public class DeleteAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteAction"/> class.
        /// </summary>
        public DeleteAction()
        {
            // This is set before any deserialized values are applied, and callers cannot overwrite
            // it.
            Action = DeviceAction.Delete;
        }

        /// <summary>
        /// Whether to also revoke any certificates associated with this device
        /// </summary>
        public bool RevokeCertificates { get; set; }
    }
}
