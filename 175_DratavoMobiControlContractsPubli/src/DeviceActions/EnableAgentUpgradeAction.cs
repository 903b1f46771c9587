/*
 * Parameterless action request setting DeviceAction.EnableAgentUpgrade; the counterpart of
 * DisableAgentUpgradeAction in this namespace.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class EnableAgentUpgradeAction : ActionBase
    {
        public EnableAgentUpgradeAction()
        {
            Action = DeviceAction.EnableAgentUpgrade;
        }
    }
}
