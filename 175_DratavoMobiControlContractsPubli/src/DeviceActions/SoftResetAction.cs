/*
 * Parameterless action request whose constructor selects DeviceAction.SoftReset and carries
 * nothing else.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class SoftResetAction : ActionBase
    {
        public SoftResetAction()
        {
            Action = DeviceAction.SoftReset;
        }
    }
}
