/*
 * Parameterless action request whose constructor selects DeviceAction.ResetELMPasscode; it sends
 * no passcode of its own.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class ResetContainerPasscodeAction : ActionBase
    {
        public ResetContainerPasscodeAction()
        {
            Action = DeviceAction.ResetELMPasscode;
        }
    }
}
