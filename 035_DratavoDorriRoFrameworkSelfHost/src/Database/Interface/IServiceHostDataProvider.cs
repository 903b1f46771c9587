using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface
{
    /// <summary>
    /// Reads and writes which hosts run a service and which of them is its master.
    /// </summary>
    public interface IServiceHostDataProvider
    {
        Task<int> InsertAsync(ServiceHostData value, CancellationToken cancellationToken);

        Task<int> UpdateAsync(ServiceHostData value, ServiceHostDataColumns ignoreColumns, CancellationToken cancellationToken);

        ICollection<ServiceHostData> GetAll();
    }
}
