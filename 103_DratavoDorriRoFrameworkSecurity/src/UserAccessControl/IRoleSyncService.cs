using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.Security.UserAccessControl
{
    /// <summary>
    /// Told when roles have been synchronized from the management servers.
    /// </summary>
    public interface IRoleSyncService
    {
        /// <summary>
        /// Runs once, before the first <see cref="OnRolesSynced"/>.
        /// </summary>
        Task OnStartup();

        Task OnRolesSynced();
    }
}
