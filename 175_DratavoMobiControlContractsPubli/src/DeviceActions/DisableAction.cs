/*
 * Action request whose constructor maps disabling a device to DeviceAction.Suspend.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class DisableAction : ActionBase
    {
        public DisableAction()
        {
            Action = DeviceAction.Suspend;
        }
    }
}
