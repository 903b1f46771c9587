using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    /// <summary>
    /// Provides access to host events.
    /// </summary>
    public interface IHostEvents
    {
        /// <summary>
        /// Notifies that the host has started.
        /// </summary>
        /// <param name="host">The host model.</param>
        void OnHostStarted(HostModel host);

        /// <summary>
        /// Notifies that the host has been updated.
        /// </summary>
        /// <param name="host">The host model.</param>
        void OnHostUpdated(HostModel host);

        /// <summary>
        /// Notifies that the host was pinged.
        /// </summary>
        /// <param name="hostId">The host identifier.</param>
        void OnHostPing(int hostId);

        /// <summary>
        /// Notifies that the host has stopped.
        /// </summary>
        /// <param name="hostId">The host identifier.</param>
        void OnHostStopped(int hostId);
    }
}
