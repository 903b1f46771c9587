using System.Collections.Generic;
using System.Linq;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

/// <summary>
/// Interface for Live View Session Tracker Storage.
/// </summary>
public interface ILiveViewSessionStorage
{
    /// <summary>
    /// While all active sessions stored in the Redis DB will be running on the same server
    /// node, having multiple instances means they will not have access to the sessions
    /// started by another one. Hence, it also must check the DB itself as well.
    /// </summary>
    ICollection<int> SessionIds { get; }

    /// <summary>
    /// For local usage (for example in POST session messages coming from a previously paused
    /// session, or if we need to start new session).
    /// </summary>
    /// <param name="sessionId">Session which data to send.</param>
    /// <param name="payload">Data to send.</param>
    void Send(int sessionId, string payload);
}
