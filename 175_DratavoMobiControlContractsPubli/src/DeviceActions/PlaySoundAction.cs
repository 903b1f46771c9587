/*
 * A data-free action: its whole payload is the DeviceAction value that the constructor writes to
 * the inherited Action property.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents an action that sends a push notification to the device and the device plays a sound
    /// even if it is in silent mode
    /// </summary>
    public class PlaySoundAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlaySoundAction"/> class.
        /// </summary>
        public PlaySoundAction()
        {
            // This is fixed per type because ActionBase restricts writes to subclasses.
            Action = DeviceAction.PlaySound;
        }
    }
}
