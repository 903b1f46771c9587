/*
 * Parameterless action request whose constructor maps this action to DeviceAction.Remount.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class TurnOffSuspendAction : ActionBase
    {
        public TurnOffSuspendAction()
        {
            Action = DeviceAction.Remount;
        }
    }
}
