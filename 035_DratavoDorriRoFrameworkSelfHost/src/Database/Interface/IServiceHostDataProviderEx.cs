using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface
{
    /// <summary>
    /// Looks up and removes a host's entry for a service as well.
    /// </summary>
    public interface IServiceHostDataProviderEx : IServiceHostDataProvider
    {
        IEnumerable<ServiceHostData> GetByHostIdAndServiceName(int hostId, string serviceName);

        Task DeleteByHostIdAndServiceNameAsync(int hostId, string serviceName, CancellationToken cancellationToken);
    }
}
