using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Framework.Client.Services
{
    /// <summary>
    /// REST client of the hosts registered with the system service.
    /// </summary>
    [ServiceClient("system")]
    [RoutePrefix("hosts")]
    public interface IHostService : IBasicConnection
    {
        [HttpGet]
        [Route("")]
        Task<IEnumerable<HostModel>> GetHosts();
    }
}
