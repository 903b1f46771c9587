/*
 * Abstracts an ONVIF probe search, given a timeout in seconds, returning found devices; the
 * cancellation token is optional.
 */
using OnvifDiscovery.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.VideoAgent.Discovery;

public interface IOnvifDiscoveryClient
{
    Task<List<DiscoveryDevice>> SearchWithProbeAsync(int timeoutSeconds, CancellationToken cancellationToken = default);
}
