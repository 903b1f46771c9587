/*
 * Parameterless action request whose constructor selects DeviceAction.RemoteRing and carries
 * nothing else.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class RemoteRingAction : ActionBase
    {
        public RemoteRingAction()
        {
            Action = DeviceAction.RemoteRing;
        }
    }
}
