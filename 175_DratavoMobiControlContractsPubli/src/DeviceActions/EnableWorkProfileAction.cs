/*
 * Parameterless action request whose constructor selects DeviceAction.EnableWorkProfile; no extra
 * fields are sent with it.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class EnableWorkProfileAction : ActionBase
    {
        public EnableWorkProfileAction()
        {
            Action = DeviceAction.EnableWorkProfile;
        }
    }
}
