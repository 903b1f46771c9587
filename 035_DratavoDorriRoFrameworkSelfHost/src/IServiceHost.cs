using System.Threading.Tasks;
using Unity;

namespace Dratavo.DorriRo.Framework.SelfHost
{
    /// <summary>
    /// One web service of the host, which can be started and stopped.
    /// </summary>
    public interface IServiceHost
    {
        string Name { get; }

        ServiceStatus Status { get; }

        /// <summary>
        /// Gets the first end point the service listens on.
        /// </summary>
        string ServiceUri { get; }

        bool HasPublicApi { get; }

        /// <summary>
        /// Gets a value indicating whether the service may be started and stopped through the service management API.
        /// </summary>
        bool SupportsServiceManagement { get; }

        void StartService(IUnityContainer hostContainer);

        Task StopService();

        void PostStartup();
    }
}
