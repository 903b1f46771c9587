using System;
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    /// <summary>
    /// Provides access to host registration.
    /// </summary>
    public interface IHostProvider
    {
        /// <summary>
        /// Registers the host startup.
        /// </summary>
        void RegisterStartup();

        /// <summary>
        /// Pings the host.
        /// </summary>
        void Ping();

        /// <summary>
        /// Registers the host stop.
        /// </summary>
        void RegisterStop();

        /// <summary>
        /// Persists the <see cref="HostModel.OverrideValraNixUrl"/> flag for the host with the given public id.
        /// </summary>
        /// <param name="publicId">The public id of the host to update.</param>
        /// <param name="overrideValraNixUrl">Desired value of the host's override flag.</param>
        /// <returns>The refreshed <see cref="HostModel"/> after the update.</returns>
        Task<HostModel> UpdateOverrideValraNixUrl(Guid publicId, bool overrideValraNixUrl);
    }
}
