/*
 * Parameterless action request whose constructor selects DeviceAction.UpgradeFirmwareSchedule; it
 * carries no schedule fields itself.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class UpgradeFirmwareAction : ActionBase
    {
        public UpgradeFirmwareAction()
        {
            Action = DeviceAction.UpgradeFirmwareSchedule;
        }
    }
}
