/*
 * Contracts for obtaining, per MobiControl instance and caller identity, a client that returns a
 * device's collected locations between start and end date strings.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.MobiControl.Contracts.PublicApi.CollectedData;

namespace LiveView.Xds.MobiControl;

public interface IMobiControlLiveViewClientFactory
{
    Task<IMobiControlLiveViewClient> CreateClient(int mcInstanceId, IIdentity identity);
}

public interface IMobiControlLiveViewClient
{
    Task<IEnumerable<CollectedLocation>> GetCollectedLocationData(string deviceId, string startDate, string endDate);
}
