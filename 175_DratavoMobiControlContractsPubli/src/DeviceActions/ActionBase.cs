using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents an action that can be sent to a device
    /// </summary>
    public abstract class ActionBase
    {
        /// <summary>
        /// Represents the unique identifier for the action
        /// </summary>
        public DeviceAction Action { get; protected set; }
    }
}
