using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.MediaTransfer;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;

/// <summary>
/// Contract for the handlers of incoming call messages, one method per message type. Each message
/// arrives wrapped in a ConnectionMessage, so a handler sees both the payload and the connection it
/// came from. Every method returns a bare Task with no result, so any reply or broadcast to
/// participants is not handed back to the caller. Faults surface only through the returned Task,
/// and callers must await it to observe them. Adding a new call message type means adding a method
/// here and implementing it in every handler. The invite handler must cope with users outside the
/// call, and the media description and ICE candidate handlers relay data from one participant to
/// the others.
/// </summary>
public interface ICallMessageHandler
{
    /// <summary>
    /// Handle an incoming message that requests joining a call.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    Task HandleCallJoinRequest(ConnectionMessage<CallJoinRequestMessage> request);

    /// <summary>
    /// Handle an incoming message that requests the names of all the users <br/>
    /// that are currently in a call with the given callId.
    /// </summary>
    /// <param name="request">An incoming message that includes the callId.</param>
    /// <returns></returns>
    Task HandleCallUsersListRequest(ConnectionMessage<CallUsersListRequest> request);

    /// <summary>
    /// Handle an incoming message that requests inviting certain users into a call.<br/>
    /// The users may be in other rooms and not in the given call.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    Task HandleCallInvitationMessage(ConnectionMessage<CallInviteMessage> request);

    /// <summary>
    /// Handle an incoming message that notifies that a user is leaving a call.<br/>
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    Task HandleCallLeaveMessage(ConnectionMessage<CallLeaveMessage> request);

    /// <summary>
    /// Handle an incoming message about the media state (video/audio) of a participant in a call.
    /// </summary>
    /// <param name="messageEvent"></param>
    /// <returns></returns>
    Task HandleMellerexPeerMediaStateMessage(ConnectionMessage<PeerMediaStateMessage> messageEvent);

    /// <summary>
    /// Handle an incoming message about the state of a participant in a call.<br/>
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    Task HandleParticipantStateChangeMessage(ConnectionMessage<CallParticipantStateChangeMessage> request);

    /// <summary>
    /// Handle an incoming message about media description.<br/>
    /// This message is sent by a participant to all the other participants in a call.<br/>
    /// The message is sent when a new participant joins the call to share each user's media description.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    Task HandleMediaDescriptionMessage(ConnectionMessage<MediaDescriptionMessage> request);

    /// <summary>
    /// Handle an incoming message with ICE candidates from a participant to be shared with other participants.<br/>
    /// This message is sent by a participant to all the other participants in a call.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    Task HandleIceCandidatesMessage(ConnectionMessage<IceCandidatesMessage> request);

    /// <summary>
    /// Handle an incoming message that requests deleting a call.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    Task HandleCallDeletionMessage(ConnectionMessage<CallDeleteRequestMessage> request);
}
