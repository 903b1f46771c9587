using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.SelfHost.Providers
{
    /// <summary>
    /// Makes one host at a time the master of a service, and lets another host take over when the master stops.
    /// </summary>
    public interface IMasterServiceProvider
    {
        /// <summary>
        /// Registers this host for the service, tries to become its master and starts watching the master.
        /// </summary>
        Task StartupAsync(Action onAcquireMaster = null, Action onShutdown = null);

        /// <summary>
        /// Removes this host from the service, handing the master role on when it held it.
        /// </summary>
        Task ShutdownAsync();
    }
}
