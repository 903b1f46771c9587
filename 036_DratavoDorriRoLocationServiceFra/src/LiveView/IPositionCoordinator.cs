using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

using System.Collections.Generic;
using System.Security.Principal;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

/// <summary>
/// Coordinates live view tracking sessions, each keyed by an integer session id.
/// </summary>
public interface IPositionCoordinator
{
    /// <summary>
    /// Raised with the id of a session being resumed.
    /// </summary>
    event EventHandler<int>? OnResumeIndoorSession;

    /// <summary>
    /// Start tracking. The actual coordinate/position data is obtained by a LiveView
    /// channel that consumes the position update event.
    /// </summary>
    /// <param name="mcId">Creator ID</param>
    /// <param name="sessionId">Requester session</param>
    /// <param name="filter">The filtering to be applied on position/coordinate updates:</param>
    /// <param name="identity">Permission principal of the user requesting the Live View session.</param>
    Task<IEnumerable<string>> StartSession(int mcId, int sessionId, object filter, object deviceInfo, IIdentity identity);

    /// <summary>
    /// Pausing keeps the session id so ResumeSession can continue it later.
    /// </summary>
    Task PauseSession(int sessionId);

    /// <summary>
    /// Resumes with a fresh device id set and returns strings for the resumed session.
    /// </summary>
    Task<IEnumerable<string>> ResumeSession(int sessionId, IReadOnlyCollection<string> deviceIds);

    /// <summary>
    /// Ends the session; it is not expected to be resumed after this.
    /// </summary>
    Task StopSession(int sessionId);

    /// <summary>
    /// Each pair maps a session id to a payload for that session, so one update can reach several
    /// sessions.
    /// </summary>
    IEnumerable<KeyValuePair<int, string>> ProcessUpdate(LiveViewPositionUpdate positionUpdate);

    /// <summary>
    /// Combines a payload with the device details and returns the resulting object.
    /// </summary>
    Task<JsonObject> ProcessDeviceDetails(JsonObject payload, JsonObject deviceDetails);

    /// <summary>
    /// A server node will compare the time slice received via a LiveView client with its own
    /// current time slice and the historical time slice values it should care to support. For
    /// those requests for which the received value is lower than the current time slice, the
    /// actual requests to the database will be initiated to fetch the missing time slices and
    /// return them back.
    /// </summary>
    /// <param name="mcInstanceId">MobiControl (MQTT) identifier of the client's creator.</param>
    /// <param name="sessionId">Identifier of the Live View session.</param>
    /// <param name="timeSlice">The time slice last seen by the specific server node.</param>
    Task ProcessTimeSlice(int mcInstanceId, int sessionId, int timeSlice, CancellationToken token = default);

    /// <summary>
    /// Fetches stored positions between startTime and endTime for one session of one MobiControl
    /// instance.
    /// </summary>
    Task<List<string>> GetOfflinePositions(int mcInstanceId, int sessionId, DateTime startTime, DateTime endTime);
}
