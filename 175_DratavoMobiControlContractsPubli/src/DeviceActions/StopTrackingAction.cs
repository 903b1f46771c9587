/*
 * Parameterless action request whose constructor selects DeviceAction.StopLocationTracking and
 * carries nothing else.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class StopTrackingAction : ActionBase
    {
        public StopTrackingAction()
        {
            Action = DeviceAction.StopLocationTracking;
        }
    }
}
