/*
 * Action request whose constructor maps enabling to DeviceAction.Resume, the counterpart of
 * DisableAction's Suspend.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class EnableAction : ActionBase
    {
        public EnableAction()
        {
            Action = DeviceAction.Resume;
        }
    }
}
