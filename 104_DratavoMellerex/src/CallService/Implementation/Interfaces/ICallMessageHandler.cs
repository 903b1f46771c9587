using System.Threading.Tasks;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.MediaTransfer;

namespace Dratavo.Mellerex.CallService.Implementation.Interfaces;

public interface ICallMessageHandler
{
    /// <summary>
    /// Handles the incoming call join request from user and notifies all the exists call participants about new user.     Also sends to the new user current call configuration and media tracks statuses.
    /// </summary>
    /// <param name="request"> Latest call join request from user.</param>
    Task HandleCallJoinRequest(ConnectionMessage<CallJoinRequestMessage> request);

    /// <summary>
    /// Handles the Call list request and return call participant list with details such as call on-hold, admin, presenter and recording status of the participant.
    /// </summary>
    /// <param name="request"> Requested message.</param>
    Task HandleCallUsersListRequest(ConnectionMessage<CallUsersListRequest> request);

    /// <summary>
    /// Handles the incoming call invite message from existing call participants.
    /// </summary>
    /// <param name="request">Call invite request.</param>
    Task HandleCallInvitationMessage(ConnectionMessage<CallInviteMessage> request);

    /// <summary>
    /// Handles the call leave message from existing call participants and notifies all the exists call participants info about who has left the call.
    /// </summary>
    /// <param name="request"> Call leave request.</param>
    Task HandleCallLeaveMessage(ConnectionMessage<CallLeaveMessage> request);

    /// <summary>
    /// Handles incoming media state message from peers and updates the status of the peer's media states accordingly. Media state message handled by SignalR Hub - Camera view.
    /// </summary>
    /// <param name="messageEvent">Message event containing the media state information.</param>
    Task HandleMellerexPeerMediaStateMessage(ConnectionMessage<PeerMediaStateMessage> messageEvent);

    /// <summary>
    /// Handles incoming participant state change message from peers and updates the status of the peer's call state change.
    /// </summary>
    /// <param name="request">Message request containing the participant state change information.</param>
    Task HandleParticipantStateChangeMessage(ConnectionMessage<CallParticipantStateChangeMessage> request);

    /// <summary>
    /// Handles incoming media description from call participants and updates the source and destination connection Id and passes the message to the call participants. Media description message handles the camera view and room view requests from call participants. The camera view media requests are passed through the event handler of the SignalR Hub. The room view requests are passed through the ToConnection method of the SignalR Hub.
    /// </summary>
    /// <param name="request">Media description request containing information about the message.</param>
    Task HandleMediaDescriptionMessage(ConnectionMessage<MediaDescriptionMessage> request);

    /// <summary>
    /// Handles incoming ice candidates message from call participants and updates the source and destination connection Id and passes the message to the call participants. Ice Candidates message handles the Ice Candidates gathering process during the WebRtc connection negotiation process
    /// </summary>
    /// <param name="request">Messages request containing the signaling candidates for peer connection.</param>
    Task HandleIceCandidatesMessage(ConnectionMessage<IceCandidatesMessage> request);
    
    /// <summary>
    /// Handles incoming call delete messages and deletes call from the CallContext.
    /// </summary>
    /// <param name="request">Message request containing the delete call information.</param>
    Task HandleCallDeletionMessage(ConnectionMessage<CallDeleteRequestMessage> request);
}
