namespace Dratavo.Mellerex.Share.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.Mellerex.Share.Model.Entities.Services;


    /// <summary>
    /// Provides methods to manage and cache Coturn (ICE server) configuration details.
    /// </summary>
    public interface ICoturnConfigurationFetcherService
    {
        /// <summary>
        /// Fetches the ICE server configuration from the remote service.
        /// </summary>
        /// <returns>A list of ICE server configuration records fetched from the server.</returns>
        Task<List<IceServerConfiguration>> FetchIceServersConfigurationFromDratavoServiceLock(bool forceUpdate = true);
    }
}
