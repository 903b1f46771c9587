/*
 * Parameterless action request whose constructor selects DeviceAction.UpdateVirusDefs and carries
 * nothing else.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class UpdateVirusDefinitionsAction : ActionBase
    {
        public UpdateVirusDefinitionsAction()
        {
            Action = DeviceAction.UpdateVirusDefs;
        }
    }
}
