/*
 * Parameterless action request whose constructor selects DeviceAction.UpgradeAgentNow and carries
 * nothing else.
 */
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    public class UpgradeAgentNowAction : ActionBase
    {
        public UpgradeAgentNowAction()
        {
            Action = DeviceAction.UpgradeAgentNow;
        }
    }
}
