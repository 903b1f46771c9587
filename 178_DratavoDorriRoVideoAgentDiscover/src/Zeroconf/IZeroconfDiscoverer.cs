/*
 * Abstracts a Zeroconf search for the given service types and timeout in seconds, returning the
 * found services as a list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.VideoAgent.Discovery.Zeroconf;

public interface IZeroconfDiscoverer
{
    Task<List<ZeroconfService>> DiscoverZeroconfServicesAsync(string[] serviceTypes, int timeoutSeconds, CancellationToken cancellationToken = default);
}
