namespace Dratavo.Mellerex.Integration.Xds.Interfaces
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A maintenance Service Provider for different databases
    /// </summary>
    public interface IMaintenanceDataProvider
    {
        /// <summary>
        /// Runs Maintenance for the respective database
        /// </summary>
        /// <param name="timeoutInSec">Time Out in Seconds for each Stored Procedure Execution</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Total Number of Deleted Records</returns>
        Task<int> RunMaintenance(int timeoutInSec, CancellationToken cancellationToken);
    }
}
