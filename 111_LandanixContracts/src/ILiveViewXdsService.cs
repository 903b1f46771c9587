using System.Collections.Generic;
using System.Threading.Tasks;

namespace Landanix.Contracts;

/// <summary>
/// Live view service of an XDS, called by the LANDANIX servers and by the other XDS servers.
/// </summary>
public interface ILiveViewXdsService
{
    Task Process(string liveViewPayload);

    Task Feed(int sessionId, string liveViewPayload);

    void UpdateLiveViewFlags(string deviceId, int summaryFlag, IEnumerable<int> sessionIds);
}
