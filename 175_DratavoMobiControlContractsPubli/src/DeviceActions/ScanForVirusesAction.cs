/*
 * Action request for DeviceAction.ScanForVirus whose QuickVirusScan flag stays false unless the
 * caller sets it.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class ScanForVirusesAction : ActionBase
    {
        public ScanForVirusesAction()
        {
            Action = DeviceAction.ScanForVirus;
        }

        public bool QuickVirusScan { get; set; }
    }
}
