/*
 * Declares one asynchronous operation that finds cameras and returns them as a list of camera info
 * records, and can be cancelled.
 */
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.VideoAgent.Discovery
{
    public interface ICameraDiscoverer
    {
        Task<List<CameraInfo>> DiscoverCamerasAsync(CancellationToken cancellationToken);
    }
}
