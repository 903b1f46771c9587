/*
 * Parameterless action request whose constructor selects DeviceAction.DisableWorkProfile; no extra
 * fields are sent with it.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class DisableWorkProfileAction : ActionBase
    {
        public DisableWorkProfileAction()
        {
            Action = DeviceAction.DisableWorkProfile;
        }
    }
}
