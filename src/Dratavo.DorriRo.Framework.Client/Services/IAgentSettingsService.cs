using System.Threading.Tasks;
using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Framework.Client.Services
{
    /// <summary>
    /// REST client of the agents' default settings.
    /// </summary>
    [ServiceClient("system")]
    [RoutePrefix("agent")]
    public interface IAgentSettingsService : IBasicConnection
    {
        [HttpGet]
        [Route("config")]
        Task<AgentSettingsModel> GetAgentSettings();
    }
}
