/*
 * Reads agent settings and replaces them as a whole AgentSettingsModel, through one getter and one
 * update method.
 */
using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
   public interface IAgentSettingsProvider
   {
      AgentSettingsModel GetAgentSettings();
      void UpdateAgentSettings(AgentSettingsModel agentSettingsModel);
   }
}
