namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Controllers
{
    using System.Threading.Tasks;
    using Framework.Client.Models;
    using Framework.Client.Services;
    using Framework.Core;
    using Framework.RestApi.Controllers;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Providers;

    /// <summary>
    /// Controller class for the agent settings.
    /// </summary>
    [Route("agent")]
    [Authorize]
    public class AgentSettingsController : BasicController, IAgentSettingsService
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AgentSettingsController));
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentSettingsController"/> class.
        /// </summary>
        /// <param name="agentSettingsProvider">The agent settings provider</param>
        public AgentSettingsController(IAgentSettingsProvider agentSettingsProvider)
        {
            this.AgentSettingsProvider = agentSettingsProvider ?? throw new System.ArgumentNullException(nameof(agentSettingsProvider));
        }

        private IAgentSettingsProvider AgentSettingsProvider { get; }

        /// <summary>
        /// Gets all agent default settings.
        /// </summary>
        /// <returns>Collection of all agent default settings</returns>
        [HttpGet]
        [Route("config")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public Task<AgentSettingsModel> GetAgentSettings()
        {
            Log.TraceBegin();

            var result = this.AgentSettingsProvider.GetAgentSettings();

            Log.TraceEnd();

            // The provider call is synchronous; Task.FromResult only wraps it to match the async
            // IAgentSettingsService contract.
            return Task.FromResult(result);
        }
    }
}
