namespace Dratavo.Mellerex.Integration.Xds.Interfaces
{
    using System.Threading;
    using System.Threading.Tasks;
    using Dratavo.Mellerex.Integration.Xds.Configurations;

    /// <summary>
    /// An interface to kickstart maintenance on different datasources
    /// </summary>
    public interface IMaintenanceService
    {
        /// <summary>
        /// Kickstarts Scheduled Maintenance
        /// </summary>
        /// <param name="configuration">The maintenance configuration.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task RunMaintenance(MaintenanceConfiguration configuration, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the user provided data purge configuration
        /// </summary>
        /// <returns>User Provided Configuration</returns>
        Task<MaintenanceConfiguration> GetConfigurations(CancellationToken cancellationToken);
    }
}
