using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

/// <summary>
/// Interface for location API.
/// </summary>
public interface ILiveViewSessionTracker
{
    /// <summary>
    /// Starts a position session with a given filter.
    /// </summary>
    /// <param name="filter">The filter.</param>
    Task<LiveViewStartSessionResult> StartSession(LiveViewLocationFilter filter);

    /// <summary>
    /// Stops the specified session.
    /// </summary>
    /// <param name="filter">The Live View filter</param>
    Task<LocationServiceResult> StopSession(LiveViewLocationFilter filter);
}
