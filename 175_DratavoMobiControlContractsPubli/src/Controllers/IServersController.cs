using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.Server;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents a public API for servers.
    /// </summary>
    [RoutePrefix("servers")]
    [Authorize]
    public interface IServersController
    {
        /// <summary>
        /// Provides all the servers in the system.
        /// </summary>
        /// <returns>All the servers in the system.</returns>
        [HttpGet]
        [Route("")]
        [Authorize]
        Servers GetServers();
    }
}
