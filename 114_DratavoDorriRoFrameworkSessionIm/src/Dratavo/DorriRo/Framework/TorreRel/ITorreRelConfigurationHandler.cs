using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.TorreRel
{
    /// <summary>
    /// Switches the TorreRel identity-provider integration and keeps TorreRel's registration of the
    /// DorriRo hosts in step with the configured hosts.
    /// </summary>
    public interface ITorreRelConfigurationHandler
    {
        Task<bool> IsIntegrationEnabled();

        Task EnableIntegration();

        Task DisableIntegration();

        Task SyncConfiguration();

        Task RemoveConfiguraition();
    }
}
