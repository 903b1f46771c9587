using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    /// <summary>
    /// Interface for host operations such as registering startup, pinging, and registering stop.
    /// </summary>
    public interface IHostProvider
    {
        /// <summary>
        /// Registers the startup operation for the host.
        /// </summary>
        void RegisterStartup();

        /// <summary>
        /// Sends a ping to check the status of the host.
        /// </summary>
        void Ping();

        /// <summary>
        /// Registers the stop operation for the host.
        /// </summary>
        void RegisterStop();

        /// <summary>
        /// Updates the override DRATAVO Assist URL for the host.
        /// </summary>
        /// <param name="publicId">The public ID of the host.</param>
        /// <param name="overrideValraNixUrl">Indicates whether to override the DRATAVO Assist URL.</param>
        /// <returns>A task that represents the asynchronous operation, containing the updated host model.</returns>
        Task<HostModel> UpdateOverrideValraNixUrl(Guid publicId, bool overrideValraNixUrl);
    }
}
