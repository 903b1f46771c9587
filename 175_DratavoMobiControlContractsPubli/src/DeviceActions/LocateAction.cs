/*
 * Parameterless action request whose constructor selects DeviceAction.Locate.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class LocateAction : ActionBase
    {
        public LocateAction()
        {
            Action = DeviceAction.Locate;
        }
    }
}
