/*
 * Lists the opened Live View sessions for a device id, and removes the given session ids of a
 * client for a device, returning a client id.
 */
using System.Collections.Generic;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.LiveView;

/// <summary>
/// Tracks indoor position Live View sessions.
/// </summary>
internal interface ILiveViewSessionProvider
{
    LocationServiceClientId CleanupSessions(string mcDeviceId, LocationServiceClientId clientId, IList<int> sessionIds);
    
    IList<LiveViewSessionData> GetOpenedSessions(string mcDeviceId);
}
