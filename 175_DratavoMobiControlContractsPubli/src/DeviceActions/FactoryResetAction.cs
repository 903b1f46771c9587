/*
 * Parameterless action request whose constructor selects DeviceAction.FactoryReset and carries
 * nothing else.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class FactoryResetAction : ActionBase
    {
        public FactoryResetAction()
        {
            Action = DeviceAction.FactoryReset;
        }
    }
}
