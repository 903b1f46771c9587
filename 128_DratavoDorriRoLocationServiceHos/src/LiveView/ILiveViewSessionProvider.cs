/*
 * Internal contract that lists a device's opened live-view sessions and cleans up given session
 * ids for a client, returning a client id.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.LiveView;

internal interface ILiveViewSessionProvider
{
    IList<LiveViewSessionData> GetOpenedSessions(string mcDeviceId);

    LocationServiceClientId CleanupSessions(string mcDeviceId, LocationServiceClientId clientId, IList<int> sessionIds);
}
