/*
 * Parameterless action request whose constructor selects DeviceAction.ResetUserBinding and carries
 * nothing else.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class ResetUserBindingAction : ActionBase
    {
        public ResetUserBindingAction()
        {
            Action = DeviceAction.ResetUserBinding;
        }
    }
}
