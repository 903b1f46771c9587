/*
 * Loads the maintenance configuration and runs maintenance with a given configuration, reporting
 * the outcome as a bool; both calls take a cancellation token.
 */
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Configurations;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces
{
    public interface IMaintenanceService
    {
        Task<bool> RunMaintenance(MaintenanceConfiguration configuration, CancellationToken cancellationToken);
        Task<MaintenanceConfiguration> GetConfigurations(CancellationToken cancellationToken);
    }
}
