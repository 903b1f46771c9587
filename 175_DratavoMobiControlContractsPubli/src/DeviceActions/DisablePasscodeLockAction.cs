/*
 * Parameterless action request whose constructor selects DeviceAction.DisablePasscodeLock; it
 * carries no other data.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class DisablePasscodeLockAction : ActionBase
    {
        public DisablePasscodeLockAction()
        {
            Action = DeviceAction.DisablePasscodeLock;
        }
    }
}
