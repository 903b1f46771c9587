using System.Threading.Tasks;
using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Framework.Client.Services
{
    /// <summary>
    /// REST client of the service management of a host's system service.
    /// </summary>
    [ServiceClient("system")]
    [RoutePrefix("services")]
    public interface IServiceManagerService : IBasicConnection
    {
        /// <summary>
        /// The health of the named operating-system service of the host.
        /// </summary>
        [HttpGet]
        [Route("{name}/status")]
        Task<HealthCheckResult> GetWindowsServiceStatus(string name);
    }
}
