/*
 * Holds the state of one connection within a call. Its media state is updated or replaced under a
 * lock held per instance, so concurrent writers do not interleave their changes.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;

public class CallParticipant
{
    public Guid ConnectionId { get; set; }
    public MessageEndPoint? EndPoint { get; set; }
    public bool OnHold { get; set; }
    public bool IsClientRecording { get; set; }
    public long JoinTime { get; set; }
    /// <summary>
    /// Because the setter is private, only the SetMediaState overloads below can swap in another
    /// instance.
    /// </summary>
    public CallParticipantMediaState MediaState { get; private set; } = new();
    private readonly object _mediaStateLock = new();

    /// <summary>
    /// Copies fields into the existing MediaState object. Streams and Tracks become fresh lists, or
    /// null when the message has none.
    /// </summary>
    public void UpdateMediaState(PeerMediaStateMessage state)
    {
        lock (_mediaStateLock)
        {
            MediaState.PresenterId = state.PresenterId;
            MediaState.Streams = state.Streams?.ToList();
            MediaState.Tracks = state.Tracks?.ToList();
            MediaState.StateId = state.StateId;
        }
    }

    /// <summary>
    /// Replaces MediaState with a new object deserialized from the JSON text.
    /// </summary>
    public void SetMediaState(string mediaState)
    {
        lock (_mediaStateLock)
        {
            MediaState = JsonHelper.Deserialize<CallParticipantMediaState>(mediaState);
        }
    }

    public void SetMediaState(CallParticipantMediaState mediaState)
    {
        lock (_mediaStateLock)
        {
            MediaState = mediaState;
        }
    }
}
