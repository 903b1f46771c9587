/*
 * Represents one connection's presence in a call, with hold and recording flags and a media state
 * guarded by a private lock. Updates either copy fields from a peer message into the existing
 * state or swap in a whole new state object.
 */
using System.Linq;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.Mellerex.Share.Model.WebRtc;
using Dratavo.Mellerex.Share.Utils.Json;

namespace Dratavo.Mellerex.CallService.Implementation.Model;

public class CallParticipant
{
    public Guid ConnectionId { get; set; }

    public MessageEndPoint EndPoint { get; set; }

    public bool OnHold { get; set; }

    public bool IsClientRecording { get; set; }

    public long JoinTime { get; set; }

    private readonly object _mediaStateLockObj = new object();

    public void UpdateMediaState(PeerMediaStateMessage state)
    {
        lock (_mediaStateLockObj)
        {
            MediaState.PresenterId = state.PresenterId;
            // ToList takes a copy of each sequence, so later additions or removals on the message
            // do not reach this state; a null sequence stays null.
            MediaState.Streams = state.Streams?.ToList();
            MediaState.Tracks = state.Tracks?.ToList();
            MediaState.StateId = state.StateId;
        }
    }

    public void SetMediaState(string mediaState)
    {
        lock (_mediaStateLockObj)
        {
            MediaState = JsonHelper.Deserialize<CallParticipantMediaState>(mediaState);
        }
    }

    public void SetMediaState(CallParticipantMediaState mediaState)
    {
        lock (_mediaStateLockObj)
        {
            MediaState = mediaState;
        }
    }

    /// <summary>
    /// Starts as an empty state so UpdateMediaState always has an object to write into before any
    /// SetMediaState call.
    /// </summary>
    public CallParticipantMediaState MediaState { get; private set; } = new CallParticipantMediaState();
}
