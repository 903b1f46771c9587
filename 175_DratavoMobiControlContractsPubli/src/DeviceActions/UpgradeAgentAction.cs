/*
 * Action request for DeviceAction.UpgradeAgent whose UpgradeAgentNow flag stays false unless the
 * caller sets it.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class UpgradeAgentAction : ActionBase
    {

        public UpgradeAgentAction()
        {
            Action = DeviceAction.UpgradeAgent;
        }

       
        public bool UpgradeAgentNow { get; set; }
    }
}
