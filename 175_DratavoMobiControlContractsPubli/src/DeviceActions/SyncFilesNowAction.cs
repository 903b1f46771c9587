/*
 * Parameterless action request whose constructor selects DeviceAction.SyncFilesNow and carries
 * nothing else.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class SyncFilesNowAction : ActionBase
    {
        public SyncFilesNowAction()
        {
            Action = DeviceAction.SyncFilesNow;
        }
    }
}
