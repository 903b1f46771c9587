/*
 * Runs data-level maintenance with a timeout in seconds and a cancellation token, returning an
 * integer.
 */
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces
{
    public interface IMaintenanceDataProvider
    {
        Task<int> RunMaintenance(int timeoutInSec, CancellationToken cancellationToken);
    }
}
