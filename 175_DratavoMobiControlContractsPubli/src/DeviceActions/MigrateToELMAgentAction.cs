/*
 * Parameterless action request whose constructor selects DeviceAction.MigrateToELMAgent and
 * carries nothing else.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    public class MigrateToELMAgentAction : ActionBase
    {
        public MigrateToELMAgentAction()
        {
            Action = Enums.DeviceActions.DeviceAction.MigrateToELMAgent;
        }
    }
}
