using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Client.Services
{
    /// <summary>
    /// REST client of the API clients registered with the system service.
    /// </summary>
    [ServiceClient("system")]
    [RoutePrefix("apiClients")]
    public interface IApiClientService : IBasicConnection
    {
        [HttpGet]
        [Route("")]
        Task<IEnumerable<ApiClientModel>> GetApiClientsAsync();

        /// <summary>
        /// Registers a client and returns it with its secret and the URLs it calls.
        /// </summary>
        [HttpPost]
        [Route("")]
        Task<ApiClientUpdateableModel> RegisterApiClientAsync([FromBody] ApiClientModel newApiClient);

        [HttpDelete]
        [Route("{clientId}")]
        Task RevokeApiClientAsync(string clientId);
    }
}
