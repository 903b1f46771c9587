/*
 * Parameterless action request that sets its Action to DeviceAction.DisableAgentUpgrade on
 * construction.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    public class DisableAgentUpgradeAction : ActionBase
    {
        public DisableAgentUpgradeAction()
        {
            Action = Enums.DeviceActions.DeviceAction.DisableAgentUpgrade;
        }
    }
}
