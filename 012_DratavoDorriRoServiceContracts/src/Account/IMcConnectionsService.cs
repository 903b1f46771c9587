using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.DorriRo.Service.Contracts.Account
{
    /// <summary>
    /// The device-server connections the account service keeps, as other services read them.
    /// </summary>
    [ServiceClient("account")]
    [RoutePrefix("")]
    public interface IMcConnectionsService : IBasicConnection
    {
        [HttpGet]
        [Route("mcConnections")]
        Task<IList<McConnectionModel>> GetMcConnections();

        [HttpGet]
        [Route("mcConnections/{id}")]
        Task<McConnectionModel> GetMcConnection(int id);
    }
}
