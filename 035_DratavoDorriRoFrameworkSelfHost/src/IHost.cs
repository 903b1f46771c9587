using System.Collections.ObjectModel;
using Unity;

namespace Dratavo.DorriRo.Framework.SelfHost
{
    /// <summary>
    /// The process's web services and the container they share.
    /// </summary>
    public interface IHost
    {
        IUnityContainer Container { get; }

        /// <summary>
        /// Gets the services by name.
        /// </summary>
        ReadOnlyDictionary<string, IServiceHost> Services { get; }
    }
}
