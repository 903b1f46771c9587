/*
 * Handles signalling for mesh calls, where peers exchange media directly and the server only
 * tracks who is in a call and relays messages between them. Most handlers first load the stored
 * call through ValidateCallRequest, which answers the sender itself when the call id is missing or
 * the call is gone. Callers then just return on null. Joins run through AddParticipant, JoinCall
 * and SetCallAsRecentAndNotify. Leaves and removals run through RemoveParticipant and
 * RemoveParticipantFromCall, which end and archive a call once it would be left with one person.
 * The call's Participants sequence is reassigned in place as people join and leave. Per-user
 * presence events go out only when the presence feature toggle is on.
 */
using System.Linq;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.CallService.Implementation.Interfaces;
using Dratavo.Mellerex.CallService.Implementation.Model;
using Dratavo.Mellerex.CallService.Implementation.Model.Room;
using Dratavo.Mellerex.RoomService.Client.Interfaces;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages.Call;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Acknowledge;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Announcement;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.Services;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.Chat.InterServerMessaging;

namespace Dratavo.Mellerex.CallService.Implementation.Services;

/// <summary>
/// Serves as the call message handler, context manager and participant manager at once, so every
/// path shares the same join and removal rules.
/// </summary>
public class MeshCallMessageHandler : ICallMessageHandler, ICallContextManager, ICallParticipantManager
{
    private ICallContextService _callService;
    private ICallParticipantService _callParticipantService;
    private IConnectionManager _connectionManager;
    private IRoomServiceClient _roomServiceClient;
    private IMessagingService _messagingService;
    private ICoturnConfigurationProviderService _coturnConfigurationProviderService;
    private ILogger<MeshCallMessageHandler> _logger;
    /// <summary>
    /// Fixed at construction, and read by SetCallStatus to decide whether to publish presence
    /// events at all.
    /// </summary>
    private readonly bool _mellerexPresenceEnabled;

    public MeshCallMessageHandler(ICallContextService callService, ICallParticipantService callParticipantService,
        IConnectionManager connectionManager, ISignalingServerInfoProvider signalingServerInfoProvider,
        IRoomServiceClient roomServiceClient, IMessagingService messagingService,
        ICoturnConfigurationProviderService coturnConfigurationProviderService, ILogger<MeshCallMessageHandler> logger)
    {
        _callService = callService;
        _callParticipantService = callParticipantService;
        _connectionManager = connectionManager;
        _roomServiceClient = roomServiceClient;
        _messagingService = messagingService;
        _coturnConfigurationProviderService = coturnConfigurationProviderService;
        _logger = logger;

        // Public servers read the "MellerexPresenceTech" toggle and all other server types read
        // "MellerexPresenceDev". The value is read once, so a toggle change has no effect until a
        // new handler is built.
        _mellerexPresenceEnabled = signalingServerInfoProvider.ServerType == SignalingServerType.Public
            ? FeatureToggles.IsEnabled("MellerexPresenceTech")
            : FeatureToggles.IsEnabled("MellerexPresenceDev");
    }

    public async Task HandleCallJoinRequest(ConnectionMessage<CallJoinRequestMessage> request)
    {
        // A null call means the sender has already been answered with a bad request or a
        // call-expiry reply.
        var call = await ValidateCallRequest(request);
        if (call == null)
        {
            return;
        }

        await JoinCall(call, request);
    }

    /// <summary>
    /// Sends an invite from a peer to every online connection of the target user. It relays each
    /// answer back to the inviter and stops relaying refusals once any connection has accepted.
    /// </summary>
    public async Task HandleCallInvitationMessage(ConnectionMessage<CallInviteMessage> request)
    {
        var call = await ValidateCallRequest(request);
        if (call == null)
        {
            return; // No active call found
        }

        var invitationMessage = request.Message;
        var connection = request.Connection;
        var callInviteBody = invitationMessage.Body;
        var destination = invitationMessage.Dst;

        // The invite body is overwritten with the server's view of the call: its room, the
        // endpoints already in it, and the ICE servers for the invitee.
        callInviteBody.RoomId = call.RoomId;
        // Filtering is by connection id, so another device of the invited user already in the call
        // stays in ConnectedUsers.
        callInviteBody.ConnectedUsers = call.Participants
            .Where(p =>
                p.ConnectionId != destination.ConnectionId) // filter the peer that is being invited from ConnectedUsers
            .Select(p => p.EndPoint).ToList();
        callInviteBody.IceServers =
            _coturnConfigurationProviderService.GetLocalCachedIceServersConfiguration(destination.UserId.ToString());

        // accepted suppresses later refusals, hasSentResponse tells whether the inviter got any
        // answer, and isAcknowledged limits the acknowledgement to the first answered response.
        var accepted = false;
        var hasSentResponse = false;
        var isAcknowledged = false;
        // Each item is one connection's answer, so a user with three online devices can yield
        // three responses here.
        await foreach (var inviteeMessage in _connectionManager.SendRequestToUser(invitationMessage))
        {
            var inviteResponse = new RoomInviteResponse() { HasAccepted = false };

            // A null entry is only logged and skipped, so it never counts as an answer.
            if (inviteeMessage?.Message is null)
            {
                _logger.LogWarning("User {UserId} have more than 1 online connections, one of them are bad",
                    destination.UserId);
                continue;
            }

            // Anything other than an invite reply is classified as a timeout, a cancel, or an
            // improper message. None of these set ResponseMessage or HasAccepted.
            if (inviteeMessage.Message is not UnifiedMessage<CallInviteMessage> messageResponse)
            {
                if (MessageUtil.IsTimeoutMessage(inviteeMessage.Message))
                {
                    _logger.LogWarning("Invitation to {UserId} timed out.", destination.UserId);
                    inviteResponse.FailureReason = FailureReason.RequestTimeout;
                }
                else if (MessageUtil.IsCancelMessage(inviteeMessage.Message))
                {
                    inviteResponse.FailureReason = FailureReason.RequestCancelled;
                }
                else
                {
                    inviteResponse.FailureReason = FailureReason.ImproperMessage;
                }
            }
            else
            {
                inviteResponse.ResponseMessage = messageResponse;
                var responseBody = messageResponse.Body;

                // A reply for a different call is marked with WrongRoomId. It can still set
                // HasAccepted below, but the switch handles the failure first.
                if (responseBody.CallId != call.CallId)
                {
                    inviteResponse.FailureReason = FailureReason.WrongRoomId;
                }

                // The first response that carries an explicit Accepted value, whether true or
                // false, sends one PEER_ACK Disconnect event to the invitee's other connections.
                // The answering connection is excluded.
                if (responseBody.Accepted.HasValue && !isAcknowledged)
                {
                    isAcknowledged = true;
                    await AcknowledgeDisconnection(inviteeMessage.Connection.UserId!.Value, messageResponse.Src,
                        call.CallId, inviteeMessage.Connection.ConnectionId);
                }

                // A missing Accepted value counts as acceptance, so only an explicit false is a
                // refusal.
                if (responseBody.Accepted is null or true)
                {
                    inviteResponse.HasAccepted = true;
                }
            }

            // Once one device has accepted, refusals, timeouts and other failures from other
            // devices are dropped. The inviter then sees the acceptance rather than a later error.
            if (accepted && !inviteResponse.HasAccepted)
            {
                continue;
            }

            // 202 is only the fallback for when there is no response message. A valid reply
            // forwards its own status.
            var status = inviteResponse.ResponseMessage?.Status ?? 202;

            // Each failure produces its own reply and skips the forward below. For example, a
            // timeout relays the timeout message itself, while a wrong call id forwards the peer's
            // reply with status 501.
            switch (inviteResponse.FailureReason)
            {
                case FailureReason.ImproperMessage:
                    await connection.ReplyBadRequest(invitationMessage,
                        new ExceptionMessage("Request Failed: Peer failed to send proper message"));
                    hasSentResponse = true;
                    continue;

                case FailureReason.WrongRoomId:
                    await connection.ForwardResponse(inviteResponse.ResponseMessage, 501);
                    hasSentResponse = true;
                    continue;

                case FailureReason.RequestTimeout:
                    await connection.ForwardResponse(inviteeMessage.Message as UnifiedMessage<ExceptionMessage>);
                    hasSentResponse = true;
                    continue;

                case FailureReason.RequestCancelled:
                    await connection.ReplyBadRequest(invitationMessage,
                        new ExceptionMessage("Request Cancelled."));
                    hasSentResponse = true;
                    continue;
            }

            if (inviteResponse.HasAccepted)
            {
                accepted = true;
            }

            await connection.ForwardResponse(inviteResponse.ResponseMessage, status);
            hasSentResponse = true;
        }

        // Reached when the stream yielded nothing or only null entries, so the inviter is told the
        // peer is offline.
        if (!accepted && !hasSentResponse)
        {
            await connection.ReplyBadRequest(invitationMessage,
                new ExceptionMessage("Request failed: invited peer is offline", ErrorCode.PeerOffline));
        }
    }

    /// <summary>
    /// Forwards a peer's leave message to the others, then removes it without sending it an exit
    /// request or another CALL_LEAVE. The leaving peer started this itself.
    /// </summary>
    public async Task HandleCallLeaveMessage(ConnectionMessage<CallLeaveMessage> request)
    {
        var call = await ValidateCallRequest(request);
        if (call == null)
        {
            // With no stored call, the sender's presence is still set to Ended when a call id was
            // given. ValidateCallRequest has already replied by then.
            if (request.Message.Body != null)
            {
                await SetCallStatus(request.Connection.UserId!.Value, request.Message.Body.CallId, UserCallStatus.Ended);
            }
            return; // No active call found
        }

        var peerLeavingEndpoint = request.Message.Src;

        // A sender that is not in the call is ignored silently.
        var participantLeaving = call.Participants.FirstOrDefault(p => p.ConnectionId == peerLeavingEndpoint.ConnectionId);
        if (participantLeaving == null)
        {
            return;
        }

        // Notify all other participants about the peer leaving
        var notifiable = call.Participants.Where(p => !p.EndPoint.Equals(peerLeavingEndpoint) && 
                                               p.ConnectionId != peerLeavingEndpoint.ConnectionId);

        // Forwarded one peer at a time, in participant order.
        foreach (var otherPeer in notifiable)
        {
            await _connectionManager.ForwardEventToPeerAsync(request.Message, otherPeer.EndPoint);
        }

        // Passing true skips NotifyAllUsers and the exit request. The last-peer rule in
        // RemoveParticipantFromCall still applies.
        await RemoveParticipant(call, participantLeaving.EndPoint, true);
    }

    /// <summary>
    /// Merges a peer's hold and recording flags into its stored state, persists them, and relays
    /// the merged state to the other peers.
    /// </summary>
    public async Task HandleParticipantStateChangeMessage(ConnectionMessage<CallParticipantStateChangeMessage> request)
    {
        var call = await ValidateCallRequest(request);
        if (call == null)
        {
            return;
        }
        
        var peerId = request.Message.Src;
        var participantState = request.Message.Body;
        var participant = call.Participants.FirstOrDefault(x => x.ConnectionId == peerId.ConnectionId);
        
        if (participant == null)
            return;

        // Null fields keep the stored value. For example, stored OnHold true and IsClientRecording
        // false, with an incoming OnHold null and IsClientRecording true, gives OnHold true and
        // IsClientRecording true.
        participant.OnHold = participantState.OnHold ?? participant.OnHold;
        participant.IsClientRecording = participantState.IsClientRecording ?? participant.IsClientRecording;
            
        // The incoming body is rewritten with the merged values. The forwarded message therefore
        // carries the full state, not just the fields the peer sent.
        participantState.OnHold = participant.OnHold;
        participantState.IsClientRecording = participant.IsClientRecording;

        // Persist Call in Cache
        await _callParticipantService.UpdateParticipantAsync(call.CallId, participant);

        // Forward the state change to other peers connected to the same call
        var peers = call.Participants.Where(p => p.ConnectionId != peerId.ConnectionId);
        foreach (var peer in peers)
        {
            await _connectionManager.ForwardEventToPeerAsync(request.Message, peer.EndPoint);
        }
    }

    /// <summary>
    /// Replies with every participant, the requester included. Media state is loaded because of the
    /// true flag passed to ValidateCallRequest.
    /// </summary>
    public async Task HandleCallUsersListRequest(ConnectionMessage<CallUsersListRequest> request)
    {
        var call = await ValidateCallRequest(request, true);
        if (call == null)
        {
            return; // No active call found
        }
        
        var connection = request.Connection;
        var message = request.Message;

        // ConnectedUsers is a lazy projection and is enumerated when the reply is built. It
        // assumes each participant endpoint has a user id.
        var messageResponse = new CallUsersListResponse
        {
            CallId = call.CallId,
            ConnectedUsers = call.Participants
                .Select(p => new CallUser()
                {
                    UserId = p.EndPoint.UserId!.Value,
                    ConnectionId = p.ConnectionId,
                    OnHold = p.OnHold,
                    IsClientRecording = p.IsClientRecording,
                    MediaState = p.MediaState
                })
            };

        await connection.Reply(message, messageResponse);
    }
    
    /// <summary>
    /// Stores a peer's new media state and sends it to every other participant as a
    /// CALL_PEER_MEDIA_STATE event.
    /// </summary>
    public async Task HandleMellerexPeerMediaStateMessage(ConnectionMessage<PeerMediaStateMessage> messageEvent)
    {
        var call = await ValidateCallRequest(messageEvent);

        // The pattern returns for a missing call and also for a Completed one. In the Completed
        // case ValidateCallRequest sends no reply, so the sender gets none.
        if (call is not { CallStatus: not CallStatus.Completed })
        {
            return; // No active call found
        }

        var sourceParticipantEndpoint = messageEvent.Message.Src;
        _logger.LogDebug("Processing media state change from peer {SourceParticipantEndpoint} {RoomId}", sourceParticipantEndpoint,  call.CallId);
        var sourceParticipant = call.Participants.FirstOrDefault(p => p.ConnectionId == sourceParticipantEndpoint.ConnectionId);
        
        if (sourceParticipant == null)
        {
            return;
        }

        // The body is applied to the participant in memory first, so the fan-out below uses the
        // merged state even if persisting fails.
        sourceParticipant.UpdateMediaState(messageEvent.Message.Body);

        // A storage failure is logged and swallowed, so the other peers are still told about the
        // change.
        try
        {
            await _callParticipantService.UpdateMediaState(call.CallId, sourceParticipant);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to update media state for participant {ParticipantId} in call {CallId}",
                sourceParticipant.ConnectionId, call.CallId);
        }
        
        var otherParticipants = call.Participants.Where(p => p.ConnectionId != sourceParticipant.ConnectionId);

        foreach (var participant in otherParticipants)
        {
            // A fresh message is built for each recipient from the stored media state, rather than
            // forwarding the sender's body.
            var messageToSend = new PeerMediaStateMessage()
            {
                CallId = call.CallId,
                PresenterId = sourceParticipant.MediaState.PresenterId,
                Streams = sourceParticipant.MediaState?.Streams,
                Tracks = sourceParticipant.MediaState?.Tracks,
                StateId = sourceParticipant.MediaState.StateId,
            };
            await _connectionManager.SendEventToPeerAsyncByConnectionId("CALL_PEER_MEDIA_STATE",
                sourceParticipantEndpoint,
                participant.EndPoint,
                messageToSend);
        }
    }

    /// <summary>
    /// Relays an offer or answer to the target connection and waits for that single reply. Anything
    /// other than a media description reply turns into a bad request to the sender.
    /// </summary>
    public async Task HandleMediaDescriptionMessage(ConnectionMessage<MediaDescriptionMessage> request)
    {
        var call = await ValidateCallRequest(request);
        if (call == null)
        {
            return;
        }

        var unifiedMsg = request.Message;
        var connection = request.Connection;

        var responseMsg = await _connectionManager.ForwardRequestToConnection(unifiedMsg);

        if (responseMsg?.Message is UnifiedMessage<MediaDescriptionMessage> forwardResponse)
        {
            await connection.ForwardResponse(forwardResponse);
        }
        else
        {
            await connection.ReplyBadRequest(unifiedMsg,
                new ExceptionMessage("Request Failed: Peer failed to send proper message"));
        }
    }

    /// <summary>
    /// ICE candidates skip call validation and are forwarded as they are, with no reply to the
    /// sender.
    /// </summary>
    public async Task HandleIceCandidatesMessage(ConnectionMessage<IceCandidatesMessage> request)
    {
        await _connectionManager.ForwardEventToPeerAsync(request.Message);
    }

    /// <summary>
    /// Finds the user's pending invite requests for the room and sends a CALL_CANCEL event for
    /// each, all at once.
    /// </summary>
    public async Task CancelCallInvitation(Guid roomId, Guid userId)
    {
        var requests = await _connectionManager.GetRequestsByUserId(userId);

        var tasks = requests
            .Where(p => p.IsCallInviteMessage(out var inviteCallMessage) && inviteCallMessage!.RoomId == roomId) // Match filter condition
            .Select(msg =>
            {
                var inviteCallMessage = msg.GetBody() as CallInviteMessage;
                // The cancel carries the invite's request id as TransactionId and the inviter's
                // endpoint as source, so the client can match it to the pending invite.
                return _connectionManager.SendEventToPeersAsyncByUserId(
                    "CALL_CANCEL",
                    [userId],
                    msg.Src,
                    new CallCancelMessage
                    {
                        CallId = inviteCallMessage!.CallId,
                        TransactionId = msg.Id
                    }
                );
            })
            .ToList();

        // With no matching requests nothing is sent.
        if (tasks.Any())
        {
            await Task.WhenAll(tasks);
        }
    }

    /// <summary>
    /// Invites a user from the server side into an existing call. It returns normally on acceptance
    /// and also when the invite was refused or failed; it throws only when no invite reply arrived
    /// at all.
    /// </summary>
    public async Task AddUser(CallContextModel call, CallMode callMode, Guid userId, Guid? connectionId,
        bool silentInvite = true,
        string? invitationMessage = null)
    {
        var callId = call.CallId;
        _logger.LogDebug("Adding user with id {UserId} to call: {CallId}", userId, callId);

        var serverId = _connectionManager.GetServerId();
        // The source is the server itself, with no user or connection. A null connectionId leaves
        // the invite addressed to the user rather than one device.
        var src = new MessageEndPoint() { Server = serverId };
        var dst = new MessageEndPoint(userId) { ConnectionId = connectionId };

        var invitationMessageToSend = MellerexMessageHelper.GetInviteCallRequestMessage(src, dst,
            callId,
            call.RoomId, invitationMessage, silentInvite);
        
        invitationMessageToSend.Body.CallMode = callMode;
        
        var inviteResponse = await QueryConferenceInvite(call, invitationMessageToSend);
        // An accepted reply returns here. A refusal or a reply for a wrong call keeps
        // ResponseMessage set and falls through to the error log below.
        if (inviteResponse.HasAccepted && inviteResponse.ResponseMessage is not null)
        {
            _logger.LogInformation("User by id {UserId} has accepted to join room with id {CallId}",
                userId, callId);
            return;
        }

        // Null means no connection returned an invite reply, for example only null entries or
        // improper messages.
        if (inviteResponse.ResponseMessage is null)
        {
            throw new Exception("Failed to send invite request");
        }

        _logger.LogError("Failure to invite user. Reason is: {FailureReason}", inviteResponse.FailureReason);
    }

    /// <summary>
    /// Ends the call for everyone: each participant is set to Ended and sent an exit request
    /// without waiting for an answer, then the call is archived.
    /// </summary>
    public async Task EndCall(CallContextModel call)
    {
        foreach (var participant in call.Participants)
        {
            await SetCallStatus(participant.EndPoint.UserId!.Value, call.CallId, UserCallStatus.Ended);
            await RemoveConferenceLeaveUser(participant.EndPoint, call.RoomId, call.CallId, false);
        }

        await _callService.MoveCallToArchiveAsync(call);
    }

    /// <summary>
    /// Deletes a call on a peer's request and, after EndCall, answers with an empty reply.
    /// </summary>
    public async Task HandleCallDeletionMessage(ConnectionMessage<CallDeleteRequestMessage> request)
    {
        var connection = request.Connection;
        var message = request.Message;
        var call = await ValidateCallRequest(request);

        if (call == null)
        {
            return; // No active call found
        }

        await EndCall(call);
        await connection.Reply<CallDeleteRequestMessage, ContentLessMessage>(message, null);
    }

    #region Publish

    /// <summary>
    /// Removes every connection of the user. Each removal also sends CALL_LEAVE and an exit
    /// request, because isOnCallLeave is false.
    /// </summary>
    public async Task RemoveParticipantByUserId(CallContextModel call, Guid userId)
    {
        var participantsToRemove =
            call.Participants
                .Where(p => p.EndPoint?.UserId?.Equals(userId) ?? false)
                .ToArray();

        if (participantsToRemove.Length == 0)
        {
            return;
        }

        foreach (var p in participantsToRemove)
        {
            await RemoveParticipant(call, p.EndPoint, false);
        }
    }

    /// <summary>
    /// Removal used by leave, kick and rejoin paths. It marks the room active and, unless the peer
    /// left on its own, tells everyone and asks the peer to exit before updating the call.
    /// </summary>
    public async Task RemoveParticipant(
        CallContextModel call,
        MessageEndPoint participant,
        bool isOnCallLeave = false)
    {
        // A null call or endpoint is ignored rather than rejected.
        if (call == null || participant == null)
        {
            return;
        }

        await _roomServiceClient.UpdateActivityTime(call.RoomId);

        if (!isOnCallLeave)
        {
            // call.Participants still includes the removed peer at this point, so it receives the
            // CALL_LEAVE too.
            await NotifyAllUsers(call, participant);
            // The exit request is started without awaiting, so removal does not depend on the
            // removed peer responding.
            _ = RemoveConferenceLeaveUser(participant, call.RoomId, call.CallId, false);
        }

        await RemoveParticipantFromCall(call, participant);
    }

    #endregion

    #region private

    /// <summary>
    /// Adds the joining connection, answers it with the call details, registers the user with the
    /// room service, and promotes the call to Connected once it has two or more participants.
    /// </summary>
    private async Task JoinCall(CallContextModel call, ConnectionMessage<CallJoinRequestMessage> connectionMessage)
    {
        var message = connectionMessage.Message;
        var participantConnection = connectionMessage.Connection;

        // need two participantIds for case when user is invited and user joins the call from multiple devices, therefore we must filter the sender of CallJoinRequestMessage
        var source = message.Src;
        // This keeps the sequence from before the join. AddParticipant reassigns
        // call.Participants, so the catch block tests whether the call was empty before this
        // joiner.
        var participants = call.Participants;

        try
        {
            var participant = await AddParticipant(call, source);
            // Null means the call is Completed, so the joiner gets a call-expiry reply instead.
            if (participant == null)
            {
                await participantConnection.ReplyBadRequest(message, new CallExpiryExceptionMessage(call.CallId));
                return;
            }

            // Prepare and send Response to the joining Peer
            await participantConnection.Reply(message,
                new CallJoinResponseMessage()
                {
                    CallId = call.CallId,
                    RoomId = call.RoomId,
                    StartTime = new DateTimeOffset(call.StartTime ?? DateTime.UtcNow).ToUnixTimeMilliseconds(),
                    JoinTime = participant!.JoinTime,
                    CallMode = CallMode.Mesh,
                    CallEstablishedTime = call.GetCallEstablishedTime(),
                    IceServers =
                        _coturnConfigurationProviderService.GetLocalCachedIceServersConfiguration(participantConnection
                            .UserId!.Value.ToString()),
                    Participants = call.Participants
                        .Where(p => p.ConnectionId != source.ConnectionId)
                        .Select(p => new CallUser()
                        {
                            UserId = p.EndPoint.UserId!.Value,
                            ConnectionId = p.ConnectionId,
                            Server = p.EndPoint.Server,
                            OnHold = p.OnHold,
                            IsClientRecording = p.IsClientRecording,
                            JoinTime = p.JoinTime,
                            MediaState = p.MediaState
                        })
                        .ToList()
                });

            await _roomServiceClient.AddParticipantAsync(call.RoomId, source.UserId!.Value);

            // Counted after the add, so the second person to join is the one who moves the call to
            // Connected.
            var thereAreOtherParticipants = call.Participants.Count() > 1;

            var shouldUpdateCall = false;
            if (call.CallStatus == CallStatus.Pending && thereAreOtherParticipants)
            {
                shouldUpdateCall = true;
                call.CallStatus = CallStatus.Connected;
                
                _callService.PublishCallStatusChanged(call.RoomId, call.CallId, call.CallStatus);
            }
            
            // The established time is set only once, on the first join that makes two or more
            // participants.
            if (call.EstablishedTime == null && thereAreOtherParticipants)
            {
                shouldUpdateCall = true;
                call.EstablishedTime = DateTime.UtcNow;
            }

            // Every participant, including the joiner, gets the refreshed CALL_USERS list.
            await SetCallAsRecentAndNotify(call);

            // The call context is written only when its status or established time changed.
            if (shouldUpdateCall) await _callService.UpdateCallContextAsync(call);
        }
        catch (Exception)
        {
            // If this joiner was the first participant, a failed join ends and archives the call.
            // Either way the exception is rethrown.
            if (!participants.Any())
            {
                await EndCall(call);
            }

            throw;
        }
    }

    /// <summary>
    /// Removes a connection from storage and from the in-memory call. A call must not keep a single
    /// person, so when only one other peer would stay, that peer is removed too and the call is
    /// archived.
    /// </summary>
    private async Task RemoveParticipantFromCall(CallContextModel call, MessageEndPoint endPoint)
    {
        // An endpoint without a connection id cannot be matched, so nothing is removed.
        if (endPoint?.ConnectionId == null)
        {
            return;
        }

        var participantsToRemove = new List<Guid>(1);
        participantsToRemove.Add(endPoint.ConnectionId.Value);

        // For example, A leaving three peers A, B and C leaves two, so only A is removed. A
        // leaving A and B leaves one, so both are removed and the call is archived.
        var participantsStillConnected = call.Participants
            .Where(p => p.ConnectionId != endPoint.ConnectionId)
            .ToList();

        if (participantsStillConnected.Count == 1)
        {
            // in case the peer that is going to be removed leaves only one other peer connected on the call,
            //  that one is removed too - a call must not be left with a single person connected
            participantsToRemove.Add(participantsStillConnected.Select(p => p.ConnectionId).First());
        }

        await _callParticipantService.RemoveParticipantsAsync(call.CallId, participantsToRemove);
        call.Participants = call.Participants.Where(p => !participantsToRemove.Contains(p.ConnectionId)).ToList();

        // Only the leaving user gets the Ended presence event here. The remaining peer is sent an
        // exit request below instead.
        await SetCallStatus(endPoint.UserId!.Value, call.CallId, UserCallStatus.Ended);

        // A count of zero also archives, which covers the last participant leaving. Already
        // Completed calls are not archived again.
        if (participantsStillConnected.Count <= 1 && call.CallStatus != CallStatus.Completed)
        {
            await _callService.MoveCallToArchiveAsync(call);
            var otherParticipant = participantsStillConnected.FirstOrDefault();
            if (otherParticipant != null)
            {
                await RemoveConferenceLeaveUser(otherParticipant.EndPoint, call.RoomId, call.CallId, false);
            }
        }
    }

    /// <summary>
    /// Publishes the user's call presence to the local server only when the presence toggle is on.
    /// The event's RoomId field carries the call id.
    /// </summary>
    private async Task SetCallStatus(Guid userId, Guid callId, UserCallStatus status)
    {
        if (!_mellerexPresenceEnabled)
        {
            return;
        }

        _logger.LogDebug("Publishing {Status} status for user {UserId}", status, userId);
        var userEvent = new UserCallStatusEvent { UserId = userId, RoomId = callId, CallStatus = status };

        await _messagingService.PublishToLocalServerAsync(userEvent);
    }

    /// <summary>
    /// Sends a server-made invite and returns as soon as one connection accepts. Otherwise it
    /// returns the last failure reason and reply it saw.
    /// </summary>
    private async Task<RoomInviteResponse> QueryConferenceInvite(
        CallContextModel call,
        UnifiedMessage<CallInviteMessage> invitationMessage)
    {
        var inviteResponse = new RoomInviteResponse();

        var destination = invitationMessage.Dst;

        // This filter is by user id, so none of the invitee's devices appear in ConnectedUsers,
        // unlike the peer-to-peer invite handler.
        invitationMessage.Body.ConnectedUsers = call.Participants
            .Where(p =>
                p.EndPoint.UserId != destination.UserId) // filter the peer that is being invited from ConnectedUsers
            .Select(p => p.EndPoint)
            .ToList();

        inviteResponse.HasAccepted = false;
        var connectionMessages = _connectionManager.SendRequest(invitationMessage);
        await foreach (var inviteeMessage in connectionMessages)
        {
            if (inviteeMessage?.Message is null)
            {
                _logger.LogWarning("User {UserId} have more than 1 online connections, one of them are bad",
                    destination.UserId);

                continue;
            }
            else if (inviteeMessage.Message is not UnifiedMessage<CallInviteMessage> messageResponse)
            {
                inviteResponse.FailureReason = FailureReason.ImproperMessage;
            }
            else
            {
                inviteResponse.ResponseMessage = messageResponse;
                var responseBody = messageResponse.Body;

                // A reply for another call keeps ResponseMessage and sets WrongRoomId. AddUser
                // then logs the failure instead of throwing.
                if (responseBody.CallId != call.CallId)
                {
                    inviteResponse.FailureReason = FailureReason.WrongRoomId;
                    continue;
                }

                // An explicit refusal keeps waiting for other devices. A null Accepted counts as
                // acceptance and ends the loop.
                if (responseBody.Accepted is false)
                {
                    continue;
                }

                inviteResponse.HasAccepted = true;
                break;
            }
        }

        return inviteResponse;
    }

    /// <summary>
    /// Resolves the call named in a message. On a missing call id or an unknown call it answers the
    /// sender itself and returns null. The flag asks the call service to include participant media
    /// state.
    /// </summary>
    private async Task<CallContextModel?> ValidateCallRequest<T>(ConnectionMessage<T> request,
        bool getParticipantMediaState = false) where T : CallMessage
    {
        var callId = request.Message.Body?.CallId;
        if (callId is null)
        {
            await request.Connection.ReplyBadRequest(request.Message, new ExceptionMessage
            {
                Details = "Invalid message for call"
            });

            return null;
        }

        var call = await _callService.GetAsync(callId.Value, getParticipantMediaState);
        if (call is not null)
        {
            return call;
        }

        // The sender's connection is rebuilt as an endpoint so it can be told directly that the
        // call is Completed before the expiry reply.
        var participant = new MessageEndPoint
        {
            ConnectionId = request.Connection.ConnectionId, UserId = request.Connection.UserId
        };
        await NotifyCallStatusChanged(participant, callId.Value, CallStatus.Completed);

        await request.Connection.ReplyBadRequest(request.Message, new CallExpiryExceptionMessage(callId.Value));
        return null;
    }

    /// <summary>
    /// Returns the participant for this connection: null for a Completed call, the existing entry
    /// for a repeat join from the same connection, or a new entry that replaces the user's first
    /// previous connection.
    /// </summary>
    private async Task<CallParticipant?> AddParticipant(
        CallContextModel call,
        MessageEndPoint endPoint)
    {
        if (call.CallStatus == CallStatus.Completed)
        {
            return null;
        }

        var existingParticipant = call.Participants.FirstOrDefault(p => p.ConnectionId == endPoint.ConnectionId);
        if (existingParticipant != null)
        {
            return existingParticipant;
        }

        // Only the first participant with the same user id is replaced, so a rejoin from a new
        // device drops one older connection.
        var callParticipant = call.Participants.FirstOrDefault(p => p.EndPoint.UserId == endPoint.UserId);
        var callParticipantToAdd = new CallParticipant
        {
            ConnectionId = endPoint.ConnectionId!.Value,
            EndPoint = endPoint,
            JoinTime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds()
        };

        // The old connection is removed before the new one is added, and without the last-peer
        // rule of RemoveParticipant, so a rejoin neither ends the call nor drops the new connection.
        if (callParticipant != null)
        {
            await _roomServiceClient.UpdateActivityTime(call.RoomId);
            await NotifyAllUsers(call, callParticipant.EndPoint);
            // Started without awaiting, like in RemoveParticipant, so the join does not wait for
            // the old connection to exit.
            _ = RemoveConferenceLeaveUser(callParticipant.EndPoint, call.RoomId, call.CallId, false);
            await _callParticipantService.RemoveParticipantsAsync(call.CallId, new List<Guid> { callParticipant.ConnectionId });
            call.Participants = call.Participants.Where(p => p.ConnectionId != callParticipant.ConnectionId).ToList();
        }

        await AddParticipant(call, callParticipantToAdd);

        // The joined event is published even on a rejoin, using the new connection id.
        await PublishParticipantJoined(call.CallId, callParticipantToAdd.ConnectionId);

        return callParticipantToAdd;
    }

    private async Task PublishParticipantJoined(Guid callId, Guid connectionId)
    {
        var participantJoinedEvent = new CallParticipantJoinedEvent
        {
            CallId = callId,
            ConnectionId = connectionId
        };

        await _messagingService.PublishAsync(participantJoinedEvent);
    }

    /// <summary>
    /// Adds the participant only when its connection is not already present, so repeat calls are
    /// harmless. A null participant list is treated as empty.
    /// </summary>
    private async Task AddParticipant(CallContextModel call, CallParticipant callParticipant)
    {
        if (call.Participants?.Any(p => p.ConnectionId == callParticipant.ConnectionId) != true)
        {
            // Append builds a new sequence assigned back to the call, so earlier references to
            // call.Participants still see the old list.
            call.Participants = (call.Participants ?? []).Append(callParticipant);
            await _callParticipantService.AddParticipantAsync(call.CallId, callParticipant);

            await SetCallStatus(callParticipant.EndPoint.UserId!.Value, call.CallId, UserCallStatus.InCall);
        }
    }

    ///<summary>
    /// Request the participant (endpoint) to clean up and leave the conference
    /// </summary>
    private async Task RemoveConferenceLeaveUser(
        MessageEndPoint participant,
        Guid roomId,
        Guid callId,
        bool waitForAcknowledgement = true)
    {
        try
        {
            // The exit request comes from the server, with no user or connection.
            var src = new MessageEndPoint(_connectionManager.GetServerId(), null, null);
            var messageRequest = _connectionManager.SendRequestToConnection(MellerexMessageHelper.GetCallExitRequestMessage(src, participant, roomId,
                callId));

            // With false, the request is started but not awaited, so this method does not wait for
            // the participant's reply.
            if (waitForAcknowledgement)
            {
                await messageRequest;
            }

            _logger.LogDebug("Removed participant cid = {Cid} from call {CallId}.", participant.ConnectionId, callId);
        }
        catch
        {
            _logger.LogError("Failed to remove participant cid = {Cid} from call {CallId}",
                participant.ConnectionId, callId);
        }
    }

    /// <summary>
    /// Sends a PEER_ACK Disconnect event for the call, with the call id as the resource, to the
    /// user's connections. The connection given as excluded does not receive it.
    /// </summary>
    private async Task AcknowledgeDisconnection(Guid userId, MessageEndPoint src, Guid callId, Guid excludeConnectionId)
    {
        // The destination endpoint is empty because the event is routed by user id in the send
        // call below.
        var eventMessage = MellerexMessageHelper.GetEventMessage("PEER_ACK", src, new MessageEndPoint(),
            new PeerAcknowledgeMessage()
            {
                MessageType = PeerAcknowledgeMessageType.Disconnect,
                ResourceId = callId.ToString()
            });

        await _connectionManager.SendEventToPeerAsyncByUserId(eventMessage, userId, null, excludeConnectionId);
    }


    /// <summary>
    /// Sends CALL_LEAVE to every current participant in parallel, the leaving endpoint included if
    /// it is still in the list.
    /// </summary>
    private async Task NotifyAllUsers(CallContextModel call, MessageEndPoint participantLeaving)
    {
        // Notify all other participants about the peer leaving
        await Task.WhenAll(call.Participants
            .Select(p => _connectionManager.SendEventToPeerAsyncByConnectionId(
                "CALL_LEAVE",
                participantLeaving,
                p.EndPoint,
                new CallLeaveMessage
                {
                    CallId = call.CallId,
                })));
    }

    /// <summary>
    /// Sends the status change with no source endpoint, directly to one connection.
    /// </summary>
    private async Task NotifyCallStatusChanged(MessageEndPoint messageEndPoint, Guid callId, CallStatus callStatus)
    {
        await _connectionManager.SendEventToPeerAsyncByConnectionId("CALL_STATUS_CHANGED", null, messageEndPoint,
            new CallStatusChanged
            {
                CallId = callId,
                CallStatus = callStatus
            });
    }

    /// <summary>
    /// Builds the participant list once and sends it as a CALL_USERS event from the server to each
    /// participant in turn. Every peer therefore gets the same snapshot.
    /// </summary>
    private async Task SetCallAsRecentAndNotify(CallContextModel call)
    {
        var participants = call.Participants;
        var connectedUsers = participants
            .Select(p => new CallUser()
            {
                UserId = p.EndPoint.UserId!.Value,
                ConnectionId = p.ConnectionId,
                Server = p.EndPoint.Server,
                OnHold = p.OnHold,
                IsClientRecording = p.IsClientRecording,
                JoinTime = p.JoinTime,
                MediaState = p.MediaState
            })
            .ToList();

        var messageEndPoint = new MessageEndPoint(_connectionManager.GetServerId(), null, null);
        foreach (var participant in participants)
        {
            await _connectionManager.SendEventToPeerAsyncByConnectionId("CALL_USERS", messageEndPoint, participant.EndPoint, new CallUsersListResponse()
            {
                CallId = call.CallId,
                CallEstablishedTime = call.GetCallEstablishedTime(),
                ConnectedUsers = connectedUsers
            });
        }
    }

    #endregion
}
