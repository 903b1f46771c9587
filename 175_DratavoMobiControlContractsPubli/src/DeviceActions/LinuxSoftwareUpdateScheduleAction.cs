/*
 * Parameterless action request whose constructor selects DeviceAction.StartLinuxUpgradeSchedule;
 * this class carries no schedule details.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class LinuxSoftwareUpdateScheduleAction : ActionBase
    {
        public LinuxSoftwareUpdateScheduleAction()
        {
            Action = DeviceAction.StartLinuxUpgradeSchedule;
        }
    }
}
