using System;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Configuration.Providers;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    /// <summary>
    /// Keeps the agent settings in the system settings.
    /// </summary>
    public class AgentSettingsProvider : IAgentSettingsProvider
    {
        public AgentSettingsProvider(IConfigurationProvider configurationProvider)
        {
            ConfigurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        }

        private IConfigurationProvider ConfigurationProvider { get; }

        public AgentSettingsModel GetAgentSettings()
        {
            return ConfigurationProvider.ReadConfiguration<AgentSettingsModel>();
        }

        public void UpdateAgentSettings(AgentSettingsModel agentSettingsModel)
        {
            ConfigurationProvider.UpdateConfiguration(agentSettingsModel ?? throw new ArgumentNullException(nameof(agentSettingsModel)));
        }
    }
}
