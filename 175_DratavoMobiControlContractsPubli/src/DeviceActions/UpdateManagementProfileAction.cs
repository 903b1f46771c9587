/*
 * Parameterless action request whose constructor selects DeviceAction.UpdateManagementProfile and
 * carries nothing else.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    public class UpdateManagementProfileAction : ActionBase
    {
        public UpdateManagementProfileAction()
        {
            Action = DeviceAction.UpdateManagementProfile;
        }
    }
}
