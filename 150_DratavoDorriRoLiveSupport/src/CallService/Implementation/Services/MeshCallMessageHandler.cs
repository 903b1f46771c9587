/*
 * Runs mesh calls on the signaling server: it handles call messages from client connections (join,
 * invite, leave, participant state, media state, media descriptions, ICE candidates, user lists,
 * deletion), and it also lets other code add users, remove participants and end calls. Every
 * handler except the ICE candidate one first resolves the call through GetCall, which replies with
 * an error and returns null when the call id is missing or the call is gone, so a null call means
 * the handler just returns. Participant changes are made on CallContextModel.Participants, saved
 * through the participant and call context services, and then sent to the other peers as events
 * through the connection manager. A join runs JoinCall, GetOrAddParticipant, AddParticipant, then
 * NotifyCallUsers; a leave runs RemoveParticipant, then RemoveFromCallContext, which archives the
 * call once at most one peer would remain. User call status events go out only when the toggle
 * held in _isMultiServerByServerType is on.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model.Room;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Acknowledge;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Constants;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Services;

/// <summary>
/// Serves as the call message handler, the call context manager and the participant manager at
/// once, so clients and other services share the same participant bookkeeping and removal rules.
/// </summary>
public class MeshCallMessageHandler(
    ICallContextService callService,
    ICallParticipantService callParticipantService,
    IConnectionManager connectionManager,
    ISignalingServerInfoProvider signalingServerInfoProvider,
    IRoomServiceClient roomServiceClient,
    IMessagingService messagingService,
    ICoturnConfigurationProviderService coturnConfigurationProviderService,
    ILogger<MeshCallMessageHandler> logger) : ICallMessageHandler, ICallContextManager, ICallParticipantManager
{
    private readonly ICallContextService _callService = callService;
    private readonly ICallParticipantService _callParticipantService = callParticipantService;
    private readonly IConnectionManager _connectionManager = connectionManager;
    private readonly IRoomServiceClient _roomServiceClient = roomServiceClient;
    private readonly IMessagingService _messagingService = messagingService;
    private readonly ICoturnConfigurationProviderService _coturnConfigurationProviderService = coturnConfigurationProviderService;
    private readonly ILogger<MeshCallMessageHandler> _logger = logger;
    /// <summary>
    /// Set once at construction: production servers read one feature toggle and all other server
    /// types read the other. OfflinePost checks it and publishes nothing when it is false.
    /// </summary>
    private readonly bool _isMultiServerByServerType = signalingServerInfoProvider.ServerType == SignalingServerType.Production
        ? FeatureToggles.IsEnabled("MellerexPresenceTech")
        : FeatureToggles.IsEnabled("MellerexPresenceDev");

    public async Task HandleCallJoinRequest(ConnectionMessage<CallJoinRequestMessage> request)
    {
        // A null call means GetCall has already replied to the requester with an error.
        var call = await GetCall(request);
        if(call == null)
        {
            return;
        }

        // The join reply, the room service update and the status change all happen inside
        // JoinCall.
        await JoinCall(call, request);
    }

    public async Task HandleCallInvitationMessage(ConnectionMessage<CallInviteMessage> request)
    {
        var call = await GetCall(request);
        if(call == null)
        {
            return;
        }
        
        
        // The call was found by the id in the message body, so this copies the call's own ids,
        // which the reply and the response checks below use.
        var (callId, roomId) = (
            call!.CallId,
            call.RoomId
        );
        
        var invitationMessage = request.Message;
        var conn = request.Connection;
        var body = invitationMessage.Body;
        var peer = invitationMessage.Dst;


        // The room id is filled in from the stored call rather than taken from the client.
        // CancelCallInvitation later finds pending invites by this room id.
        body.RoomId = roomId;
        // The invitee gets every current participant endpoint except any entry with its own
        // connection id, and ICE servers picked for its user id.
        body.ConnectedUsers = call.Participants
            .Where(p => p.ConnectionId != peer.ConnectionId)
            .Select(p => p.EndPoint)
            .ToList();
        body.IceServers = _coturnConfigurationProviderService.GetLocalCachedIceServersConfiguration(peer.UserId.ToString()!);

        // accepted becomes true once any connection of the invitee accepts. hasSentResponse tracks
        // whether the inviter has received any reply at all. isAcknowledged makes sure the
        // acknowledge event goes out only once.
        var accepted = false;
        var hasSentResponse = false;
        var isAcknowledged = false;

        // The request goes to the invited user, and the stream can yield one response per
        // connection of that user, so the inviter may get several forwarded replies to one invite.
        await foreach (var responseMessage in _connectionManager.SendRequestToUser(invitationMessage))
        {
            var response = new RoomInviteResponse
            {
                HasAccepted = false,
                ResponseMessage = null
            };
            // A response with no message is skipped. It counts neither as a reply nor as a
            // refusal.
            if (responseMessage?.Message == null)
            {
                _logger.LogWarning("User {UserId} have more than 1 online connections, one of them are bad", peer.UserId);
                continue;
            }

            // If the response is not a typed invite reply, it is sorted into timeout, cancellation
            // or improper message. Each of these ends in a different error reply to the inviter in
            // the switch below.
            if (responseMessage.Message is not UnifiedMessage<CallInviteMessage> message)
            {
                if (MessageUtil.IsTimeoutMessage(responseMessage.Message))
                {
                    _logger.LogWarning("Invitation to {UserId} timed out.", peer.UserId);
                    response.FailureReason = FailureReason.RequestTimeout;
                }
                else if (MessageUtil.IsCancelMessage(responseMessage.Message))
                {
                    response.FailureReason = FailureReason.RequestCancelled;
                }
                else
                {
                    response.FailureReason = FailureReason.ImproperMessage;
                }
            }
            else
            {
                response.ResponseMessage = message;
                var responseBody = message.Body;
                // A reply that names another call is marked WrongRoomId. That reason takes
                // precedence in the switch, so the reply is forwarded with status 501 and never
                // sets accepted, even if it says it accepted.
                if (responseBody.CallId != callId)
                {
                    response.FailureReason = FailureReason.WrongRoomId;
                }

                // The first reply that carries an explicit accept or decline triggers
                // AcknowledgeCall. That sends a peer acknowledge event to the responding user,
                // excluding the connection that answered.
                if (responseBody is { Accepted: not null } && !isAcknowledged)
                {
                    isAcknowledged = true;
                    await AcknowledgeCall(responseMessage.Connection!.UserId!.Value, message.Src, callId,
                        responseMessage.Connection.ConnectionId);
                }

                // A missing Accepted value counts as acceptance. Only an explicit false is treated
                // as a decline.
                if(responseBody.Accepted ?? true)
                {
                    response.HasAccepted = true;
                }
            }

            // Once one connection has accepted, later replies that do not accept are dropped, so
            // the inviter never sees a decline after an acceptance. Example: connection A
            // declines, so its decline is forwarded; B then accepts, so accepted becomes true; C
            // then times out, so its reply is skipped here.
            if (accepted && !response.HasAccepted)
            {
                continue;
            }

            // The default case is reached only through the typed-reply branch, because the other
            // branch always sets a failure reason. So responseMsg is non-null there, and 202 is
            // used only if that reply carries no status.
            var statusCode = response.ResponseMessage?.Status ?? 202;
            var responseMsg = response.ResponseMessage;

            switch (response.FailureReason)
            {
                case FailureReason.ImproperMessage:
                    await conn.ReplyBadRequest(invitationMessage,
                        new ExceptionMessage
                        {
                            Details = "Request Failed: Peer failed to send proper message"
                        });
                    hasSentResponse = true;
                    continue;
                case FailureReason.WrongRoomId:
                    await conn.ForwardResponse(responseMsg!, status: 501);
                    hasSentResponse = true;
                    continue;
                case FailureReason.RequestTimeout:
                    // A timeout reply is forwarded to the inviter as the exception message the
                    // connection manager produced.
                    await conn.ForwardResponse(responseMessage.Message as UnifiedMessage<ExceptionMessage>);
                    hasSentResponse = true;
                    continue;
                case FailureReason.RequestCancelled:
                    await conn.ReplyBadRequest(invitationMessage,
                        new ExceptionMessage { Details = "Request Cancelled."
                        });
                    hasSentResponse = true;
                    continue;
                default:
                    if(response.HasAccepted)
                    {
                        accepted = true;
                    }
                    await conn.ForwardResponse(responseMsg!, status: statusCode);
                    hasSentResponse = true;
                    break;
            }
        }
        
        // Both flags are false only when no connection returned a usable message, so the inviter
        // is told the peer is offline.
        if (!accepted && !hasSentResponse)
        {
            await conn.ReplyBadRequest(invitationMessage, new ExceptionMessage
            {
                Details = $"Request failed: invited peer is offline",
                ErrorCode = ErrorCode.PeerIsOffline,
            });
        }
    }

    /// <summary>
    /// Sends a PeerAcknowledge event of type BuddyCall that carries the call id as its resource id.
    /// The src is the responding endpoint and the destination is empty; the event is sent to the
    /// user by user id, excluding one connection.
    /// </summary>
    private async Task AcknowledgeCall(Guid userId, MessageEndPoint src, Guid callId, Guid excludeConnectionId)
    {
        var ackAcknowledgeMessage = MellerexMessageHelper.GetEventMessage(
            UnifiedMessageConstants.PeerAcknowledge,
            src,
            new MessageEndPoint(),
            new PeerAcknowledgeMessage
            {
                MessageType = PeerAcknowledgeMessageType.BuddyCall,
                ResourceId = callId.ToString(),
            }
        );

        await _connectionManager.SendEventToPeerAsyncByUserId(ackAcknowledgeMessage, userId, excludeConnectionId: excludeConnectionId);
    }

    public async Task HandleCallLeaveMessage(ConnectionMessage<CallLeaveMessage> request)
    {
        // When the call no longer exists but the body is present, the leaving user still gets a
        // Timeout call status, so their status does not stay in-call.
        var call = await GetCall(request);
        if (call == null)
        {
            if (request.Message.Body != null)
            {
                await OfflinePost(request.Connection.UserId!.Value, request.Message.Body.CallId, UserCallStatus.Timeout);
            }
            return;
        }
        
        var peerLeavingEndpoint = request.Message.Src;
        // Participants are matched by connection id, so a leave from a connection not in the call
        // changes nothing.
        var participantLeaving = call.Participants.FirstOrDefault(p => p.ConnectionId == peerLeavingEndpoint.ConnectionId);
        if (participantLeaving == null)
        {
            return;
        }
        // The leave message is forwarded as-is to every other participant.
        var participantsToNotify = call.Participants.Where(p => 
            !p.EndPoint.Equals(peerLeavingEndpoint) && p.ConnectionId != peerLeavingEndpoint.ConnectionId);

        foreach (var participant in participantsToNotify)
        {
            await _connectionManager.ForwardEventToPeerAsync(request.Message, participant.EndPoint);
        }
        
        // isOnCallLeave is true because the other peers were told above, so RemoveParticipant
        // skips its own leave notification and exit request and only updates the call context.
        await RemoveParticipant(call, participantLeaving.EndPoint, true);
    }
    
    public async Task HandleParticipantStateChangeMessage(ConnectionMessage<CallParticipantStateChangeMessage> request)
    {
        var call = await GetCall(request);
    
        if(call == null)
        {
            return;
        }
        
        var peerId = request.Message.Src;
        
        // Only a connection that is a participant of the call can change its state.
        var participantStateChanged = call.Participants
            .FirstOrDefault(x => x.ConnectionId == peerId.ConnectionId);
        
        if (participantStateChanged == null)
        {
            return;
        }
        
        var callParticipantStateChangeMessage = request.Message.Body;

        // Both fields are optional in the message. Only the fields that are present overwrite the
        // stored state; absent fields keep the previous value.
        if (callParticipantStateChangeMessage.OnHold.HasValue)
        {
            participantStateChanged.OnHold = callParticipantStateChangeMessage.OnHold.Value;
        }

        if (callParticipantStateChangeMessage.IsClientRecording.HasValue)
        {
            participantStateChanged.IsClientRecording = callParticipantStateChangeMessage.IsClientRecording.Value;
        }

        // The merged state is written back into the incoming body, so the forwarded event always
        // carries both values. Example: a stored OnHold of true with a message that sets only
        // IsClientRecording true forwards OnHold true and IsClientRecording true.
        callParticipantStateChangeMessage.OnHold = participantStateChanged.OnHold;
        callParticipantStateChangeMessage.IsClientRecording = participantStateChanged.IsClientRecording;

        // The merged participant is saved before the other peers are told of it.
        await _callParticipantService.UpdateParticipantAsync(call.CallId, participantStateChanged);

        var participants = call.Participants.Where(p => p.ConnectionId != peerId.ConnectionId);
        
        foreach (var participant in participants)
        {
            await _connectionManager.ForwardEventToPeerAsync(request.Message, participant.EndPoint);
        }
    }
    
    public async Task HandleCallUsersListRequest(ConnectionMessage<CallUsersListRequest> request)
    {
        // Media state is loaded only for this request, because the reply includes each
        // participant's MediaState.
        var call = await GetCall(request, getParticipantMediaState: true);
        if(call == null)
        {
            return;
        }
        
        var connection = request.Connection;
        var message = request.Message;
        // The list includes the requesting connection itself, with hold, recording and media state
        // for each participant.
        await connection.Reply(message, new CallUsersListResponse
        {
            CallId = call.CallId,
            ConnectedUsers = call.Participants.Select(p => new CallUser()
            {
                UserId = p.EndPoint.UserId!.Value,
                ConnectionId = p.ConnectionId,
                OnHold = p.OnHold,
                IsClientRecording = p.IsClientRecording,
                MediaState = p.MediaState
            }).ToList()
        });
    }
    
    public async Task HandleMellerexPeerMediaStateMessage(ConnectionMessage<PeerMediaStateMessage> messageEvent)
    {
        // Media state is not loaded with the call here. The incoming message replaces the sender's
        // media state before it is stored and forwarded.
        var call = await GetCall(messageEvent, false);

        // Media updates for a missing or finished call are ignored. GetCall has already answered
        // the missing case.
        if(call is null or { CallStatus: CallStatus.Finished })
        {
            return;
        }
        var sourceParticipantEndpoint = messageEvent.Message.Src;
        _logger.LogDebug("Processing media state change from peer {SourceParticipantEndpoint} {RoomId}", sourceParticipantEndpoint, call.CallId);
        var sourceParticipant = call.Participants.FirstOrDefault(p => p.ConnectionId == sourceParticipantEndpoint.ConnectionId);

        if (sourceParticipant == null)
        {
            return;
        }

        // The in-memory participant is updated first, so the events below carry the new state even
        // if saving it fails.
        sourceParticipant.UpdateMediaState(messageEvent.Message.Body);


        // A failed save is logged and not rethrown, so the other peers still receive the update.
        try
        {
            await _callParticipantService.UpdateMediaState(call.CallId, sourceParticipant);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update media state for participant {ParticipantId} in call {CallId}",
                sourceParticipant.ConnectionId, call.CallId);
        }

        foreach (var participant in call.Participants.Where(p => p.ConnectionId != sourceParticipant.ConnectionId))
        {
            // Each recipient gets a new message built from the sender's stored media state, not
            // the raw incoming body, with the call id taken from the call.
            var peerMediaState = new PeerMediaStateMessage
            {
                CallId = call.CallId,
                PresenterId = sourceParticipant.MediaState.PresenterId,
                Streams = sourceParticipant.MediaState?.Streams,
                Tracks = sourceParticipant.MediaState?.Tracks,
                StateId = sourceParticipant.MediaState.StateId
            };

            await _connectionManager.SendEventToPeerAsyncByConnectionId(
                UnifiedMessageConstants.CallPeerMediaState, sourceParticipantEndpoint,
                participant.EndPoint, peerMediaState);
        }
    }

    public async Task HandleMediaDescriptionMessage(ConnectionMessage<MediaDescriptionMessage> request)
    {
        var call = await GetCall(request);
        if (call == null)
        {
            return;
        }

        // Media descriptions are request/response: the request is passed to the target connection
        // and the reply is sent back to the requester.
        var unifiedMsg = request.Message;
        var connection = request.Connection;

        // Here we just wait for the response and then pass it back to the requester
        var response = await _connectionManager.ForwardRequestToConnection(
            unifiedMsg,
            timeOutMillis: 10000);

        // Anything other than a typed media description reply, including no response within the
        // 10-second timeout, becomes a bad request reply to the requester.
        if (response?.Message is not UnifiedMessage<MediaDescriptionMessage> responseMessage)
        {
            await connection.ReplyBadRequest(unifiedMsg, new ExceptionMessage
            {
                Details = "Request Failed: Peer failed to send proper message"
            });
            return;
        }

        await connection.ForwardResponse(responseMessage);
    }

    public async Task HandleIceCandidatesMessage(ConnectionMessage<IceCandidatesMessage> request)
    {
        // ICE candidates are forwarded without looking up the call or checking that the sender is
        // a participant.
        await _connectionManager.ForwardEventToPeerAsync(request.Message);
    }
    
    public async Task CancelCallInvitation(Guid roomId, Guid userId)
    {
        // Looks through the user's pending requests for call invites whose room id matches, and
        // sends that user a CallCancel event for each one. Each event carries the invite's call id
        // and the id of the original request as TransactionId.
        var pendingRequests = await _connectionManager.GetRequestsByUserId(userId);

        var tasks = pendingRequests.Where(p =>
            {
                if (MessageUtil.IsCallInviteMessage(p, out var invitation))
                {
                    return invitation.RoomId == roomId;
                }

                return false;
            }).Select(msg =>
            {
                var invitation = msg.GetBody() as CallInviteMessage;
                return _connectionManager.SendEventToPeersAsyncByUserId(UnifiedMessageConstants.CallCancel, [userId],
                    msg.Src, new CallCancelMessage
                    {
                        CallId = invitation!.CallId,
                        TransactionId = msg.Id
                    });
            }).ToList();

        // The cancel events for all matching invites are sent at once and awaited together. With
        // no matches nothing is sent.
        if (tasks.Any())
        {
            await Task.WhenAll(tasks);
        }
    }

    /// <summary>
    /// Invites a user on behalf of the server, not a client. The sender endpoint is this server,
    /// the target is the user with an optional connection id, and the invite type is Mesh.
    /// </summary>
    public async Task AddUser(CallContextModel call, CallMode callMode, Guid userId, Guid? connectionId, bool silentInvite = true, string? invitationMessage = null)
    {
        var callId = call.CallId;
        _logger.LogDebug("Adding user with id {UserId} to call: {CallId}", userId, callId);
        var invitationRequest = MellerexMessageHelper.GetInviteCallRequestMessage(
            new MessageEndPoint { Server = _connectionManager.GetServerId() },
            new MessageEndPoint(userId) { ConnectionId = connectionId }, 
            callId, call.RoomId, invitationMessage, silentInvite, CallType.Mesh);
        invitationRequest.Body.CallMode = callMode;
        // SendInviteRequest stops at the first acceptance. A decline is only logged, but a result
        // with no typed reply at all, for example every response being null or improper, throws.
        var response = await SendInviteRequest(call, invitationRequest);
        if (response.HasAccepted && response.ResponseMessage != null)
        {
            _logger.LogInformation("User by id {UserId} has accepted to join room with id {CallId}", userId, callId);
        }
        else
        {
            if (response.ResponseMessage == null)
            {
                throw new Exception("Failed to send invite request");
            }
            _logger.LogError("Failure to invite user. Reason is: {FailureReason}", response.FailureReason);
        }
    }

    /// <summary>
    /// Each participant gets a Timeout call status and an exit request that is not awaited. The
    /// participant list itself is not changed here, and the call is archived last.
    /// </summary>
    public async Task EndCall(CallContextModel call, Guid? requesterId = null)
    {
        foreach (var participant in call!.Participants)
        {
            await OfflinePost(participant.EndPoint.UserId!.Value, call.CallId, UserCallStatus.Timeout);

            await RemoveFromCallMesh(participant.EndPoint, call.RoomId, call.CallId, false);
        }
        await _callService.MoveCallToArchiveAsync(call, requesterId);
    }
    
    public async Task HandleCallDeletionMessage(ConnectionMessage<CallDeleteRequestMessage> request)
    {
        var connection = request.Connection;
        var message = request.Message;

        var call = await GetCall(request);
        if(call == null)
        {
            return;
        }
        
        // The requester's user id is passed as the one who ended the call, and an empty reply
        // confirms the deletion.
        await EndCall(call, connection.UserId);

        await connection.Reply(message, default(ContentLessMessage));
    }

    public async Task RemoveParticipantByUserId(CallContextModel call, Guid userId)
    {
        // Every connection of the user is taken, so a user in the call from two devices loses
        // both. The array fixes the set before RemoveParticipant reassigns call.Participants.
        var participantsToRemove = call.Participants
            .Where(p => p.EndPoint?.UserId == userId)
            .ToArray();
        if (participantsToRemove.Length <= 0)
        {
            return;
        }
        foreach (var p in participantsToRemove)
        {
            // isOnCallLeave is false, so each removed connection is also sent a leave notification
            // and an exit request.
            await RemoveParticipant(call, p.EndPoint, false);
        }
    }
    
    public async Task RemoveParticipant(CallContextModel call, MessageEndPoint participant, bool isOnCallLeave = false)
    {
        if (call is null || participant is null)
        {
            return;
        }
        // The room's activity time is updated on every removal.
        await _roomServiceClient.UpdateActivityTime(call.RoomId);

        if (!isOnCallLeave)
        {
            // The leave event goes to all current participants, the leaving one included, because
            // the call context is not updated until after this.
            await NotifyParticipantLeaving(participant, call);
            _ = RemoveFromCallMesh(participant, call.RoomId, call.CallId, false);
        }
        
        // Runs last because it may remove the final remaining peer and archive the call.
        await RemoveFromCallContext(call, participant);
    }

    private async Task RemoveFromCallContext(CallContextModel call, MessageEndPoint participant)
    {
        // Without a connection id nothing can be matched, so no participant is removed and no
        // status is posted.
        if (participant?.ConnectionId == null)
        {
            return;
        }

        var participantsToRemove = new List<Guid>(1);
        participantsToRemove.Add(participant.ConnectionId.Value);

        // Holds the participants who would remain after this removal.
        var mellerexParticipants = call.Participants.Where(p => p.ConnectionId != participant.ConnectionId).ToList();
        // A call cannot continue with one peer, so if exactly one would remain it is removed too.
        // Example: with A, B and C, removing A leaves two peers and the call goes on; removing B
        // next leaves only C, so B and C are both removed.
        if (mellerexParticipants.Count == 1)
        {
            participantsToRemove.Add(mellerexParticipants.Select(p => p.ConnectionId).First());
        }
        
        await _callParticipantService.RemoveParticipantsAsync(call.CallId, participantsToRemove);
        // The in-memory list is filtered only after the store accepted the removal, so both views
        // drop the same connections.
        call.Participants = call.Participants.Where(p => !participantsToRemove.Contains(p.ConnectionId)).ToList();
        
        // The Timeout status is posted for the participant passed in, not for a peer removed
        // alongside it.
        await OfflinePost(participant.UserId!.Value, call.CallId, UserCallStatus.Timeout);

        // With one or no peers left the call is archived, with the leaving user recorded as
        // requester. A call that is already Finished is not archived again.
        if (mellerexParticipants.Count <= 1 && call.CallStatus != CallStatus.Finished)
        {
            await _callService.MoveCallToArchiveAsync(call, participant.UserId);
            var lastMellerexPeer = mellerexParticipants.FirstOrDefault();
            if (lastMellerexPeer != null)
            {
                // The remaining peer was removed from the context above, so it is also sent an
                // exit request here.
                await RemoveFromCallMesh(lastMellerexPeer.EndPoint, call.RoomId, call.CallId, false);
            }
        }
    }

    private async Task RemoveFromCallMesh(MessageEndPoint participant, Guid roomId, Guid callId, bool waitForAcknowledgement = true)
    {
        try
        {
            // The exit request is sent in this server's name, with no user or connection on the
            // sender endpoint.
            var remoteCallMesh = new MessageEndPoint(_connectionManager.GetServerId(), null, null);
            
            var callExitMessage = MellerexMessageHelper.GetCallExitRequestMessage(remoteCallMesh, participant, roomId, callId);

            // The send starts here. With waitForAcknowledgement false it is not awaited, and the
            // debug line below is logged right after the send starts.
            var response = _connectionManager.SendRequestToConnection<CallExitMessage>(callExitMessage);
            if (waitForAcknowledgement)
            {
                await response;
            }
            
                _logger.LogDebug("Removed participant cid = {Cid} from call {CallId}.", participant.ConnectionId, callId);
        }
        catch
        {
            _logger.LogError("Failed to remove participant cid = {Cid} from call {CallId}", participant.ConnectionId, callId);
        }
    }


    private async Task NotifyParticipantLeaving(MessageEndPoint participantLeaving, CallContextModel call)
    {
        // Each participant is sent a CallLeave event that names the leaving endpoint as its
        // source, and all sends run together.
        await Task.WhenAll(call.Participants.Select(p => {
                        return _connectionManager.SendEventToPeerAsyncByConnectionId(UnifiedMessageConstants.CallLeave, participantLeaving, p.EndPoint, new CallLeaveMessage
                        {
                            CallId = call.CallId
                        });
                    })
                );
    }

    private async Task JoinCall(CallContextModel call, ConnectionMessage<CallJoinRequestMessage> connectionMessage)
    {
        var unifiedMessage = connectionMessage.Message;
        var connection = connectionMessage.Connection;
        var source = unifiedMessage.Src;
        // Keeps the participant list as it was before this join, since adding a participant
        // reassigns call.Participants. The catch block uses it to tell whether the call had no one
        // in it before.
        var participants = call.Participants;

        try
        {
            var participant = await GetOrAddParticipant(call, source);
            // A null participant means the call is Finished, so the joiner gets a call expiry
            // error.
            if (participant == null)
            {
                await connection.ReplyBadRequest(unifiedMessage, new CallExpiryExceptionMessage { CallId = call.CallId });
                return;
            }

            // The joiner's reply lists every other participant with its server, hold, recording,
            // join time and media state. If the call has no start time, the current time is used
            // for it.
            var response = new CallJoinResponseMessage
            {
                CallId = call.CallId,
                RoomId = call.RoomId,
                StartTime = new DateTimeOffset(call.StartTime ?? DateTime.UtcNow).ToUnixTimeMilliseconds(),
                JoinTime = participant!.JoinTime,
                CallMode = CallMode.FullBuddy,
                CallEstablishedTime = call.GetCallEstablishedTime(),
                IceServers = _coturnConfigurationProviderService.GetLocalCachedIceServersConfiguration(connection.UserId!.Value.ToString()),
                Participants = call.Participants.Where(p => p.ConnectionId != source.ConnectionId)
                    .Select(p => new CallUser
                    {
                        UserId = p.EndPoint.UserId!.Value,
                        ConnectionId = p.ConnectionId,
                        Server = p.EndPoint.Server,
                        OnHold = p.OnHold,
                        IsClientRecording = p.IsClientRecording,
                        JoinTime = p.JoinTime,
                        MediaState = p.MediaState
                    }).ToList()
            };

            // The reply goes out before the room service is updated and the status changes, so the
            // joiner has the peer list before the others get the new CALL_USERS list.
            await connection.Reply(unifiedMessage, response);

            await _roomServiceClient.AddParticipantAsync(call.RoomId, source.UserId!.Value);

            var isCallEstablished = false;

            // Counted after the join, so the call becomes established once a second connection is
            // present.
            var multipleParticipants = call.Participants.Count() > 1;

            // A waiting call moves to Ongoing and the change is published at once. EstablishedTime
            // is set separately, the first time the call has more than one participant.
            if (call.CallStatus == CallStatus.Waiting && multipleParticipants)
            {
                isCallEstablished = true;
                call.CallStatus = CallStatus.Ongoing;
                _callService.PublishCallStatusChanged(call.RoomId, call.CallId, call.CallStatus);
            }

            if (call.EstablishedTime == null && multipleParticipants)
            {
                isCallEstablished = true;
                call.EstablishedTime = DateTime.UtcNow;
            }

            // Every participant, the joiner included, receives the full updated user list.
            await NotifyCallUsers(call);

            // The context is saved only when the call became established on this join.
            // CallStartedEvent is published only if that save reports success, with the first
            // participant from before the join as requester.
            if (isCallEstablished && await _callService.UpdateCallContextAsync(call))
            {
                await _messagingService.PublishToLocalServerAsync(new CallStartedEvent
                {
                    RoomId = call.RoomId,
                    RequesterId = participants.First().EndPoint.UserId
                });
            }
        }
        catch
        {
            // If the call had no participants before this join, it is ended so it does not stay
            // open with nobody in it. The exception is then rethrown.
            if (!participants.Any())
            {
                await EndCall(call, connection.UserId);
            }
            throw;
        }
    }

    private async Task<CallParticipant?> GetOrAddParticipant(CallContextModel call, MessageEndPoint endPoint)
    {
        // A finished call accepts no joins, and the null result makes JoinCall reply with a call
        // expiry error.
        if (call.CallStatus == CallStatus.Finished)
        {
            return null;
        }

        // A second join from a connection already in the call returns that participant unchanged,
        // with no new persistence and no joined event.
        var existingParticipant = call.Participants.FirstOrDefault(p => p.ConnectionId == endPoint.ConnectionId);
        if (existingParticipant != null)
        {
            return existingParticipant;
        }

        // Another connection of the same user is found by user id, and the new connection replaces
        // it.
        var previousParticipant = call.Participants.FirstOrDefault(p => p.EndPoint.UserId == endPoint.UserId);

        // The join time is Unix milliseconds.
        var newParticipant = new CallParticipant
        {
            ConnectionId = endPoint.ConnectionId!.Value,
            EndPoint = endPoint,
            JoinTime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds()
        };

        // The old connection is removed before the new one is added, and without the last-peer
        // rule of RemoveParticipant, so a rejoin neither ends the call nor drops the new connection.
        if (previousParticipant != null)
        {
            await _roomServiceClient.UpdateActivityTime(call.RoomId);
            await NotifyParticipantLeaving(previousParticipant.EndPoint, call);
            _ = RemoveFromCallMesh(previousParticipant.EndPoint, call.RoomId, call.CallId, false);
            await _callParticipantService.RemoveParticipantsAsync(call.CallId, new List<Guid> { previousParticipant.ConnectionId });
            call.Participants = call.Participants.Where(p => p.ConnectionId != previousParticipant.ConnectionId).ToList();
        }

        await AddParticipant(call, newParticipant);

        // The joined event is published only for a newly added connection.
        await PublishParticipantJoined(call.CallId, newParticipant.ConnectionId);

        return newParticipant;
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

    private async Task AddParticipant(CallContextModel call, CallParticipant callParticipant)
    {
        // A connection already present is not added twice.
        if (call.Participants?.Any(p => p.ConnectionId == callParticipant.ConnectionId) ?? false)
        {
            return;
        }

        // The in-memory list is extended first, then the participant is saved, then the user is
        // marked InCall.
        call.Participants = call.Participants.Append(callParticipant);
        await _callParticipantService.AddParticipantAsync(call.CallId, callParticipant);

        await OfflinePost(callParticipant.EndPoint.UserId!.Value, call.CallId, UserCallStatus.InCall);
    }

    /// <summary>
    /// Publishes the user's call status to the local server when _isMultiServerByServerType is
    /// true. The call id is carried in the event's RoomId field.
    /// </summary>
    private async Task OfflinePost(Guid userId, Guid callId, UserCallStatus status)
    {
        if (!_isMultiServerByServerType)
        {
            return;
        }
        _logger.LogDebug("Publishing {Status} status for user {UserId}", status, userId);
        var userOfflineEvent = new UserCallStatusEvent
        {
            UserId = userId,
            RoomId = callId,
            CallStatus = status
        };
        await _messagingService.PublishToLocalServerAsync(userOfflineEvent);
    }

    private async Task NotifyCallUsers(CallContextModel call)
    {
        var participants = call.Participants;
        // The list is built once and the same instance is sent to every participant.
        var connectedUsers = participants.Select(p => new CallUser
        {
            UserId = p.EndPoint.UserId!.Value,
            ConnectionId = p.ConnectionId,
            Server = p.EndPoint.Server,
            OnHold = p.OnHold,
            IsClientRecording = p.IsClientRecording,
            JoinTime = p.JoinTime,
            MediaState = p.MediaState
        }).ToList();

        // CALL_USERS events are sent in this server's name, with no user or connection on the
        // sender endpoint.
        var serverEndPoint = new MessageEndPoint(_connectionManager.GetServerId(), null, null);

        foreach (var participant in participants)
        {
            await _connectionManager.SendEventToPeerAsyncByConnectionId("CALL_USERS", serverEndPoint, participant.EndPoint,
                new CallUsersListResponse
                {
                    CallId = call.CallId,
                    CallEstablishedTime = call.GetCallEstablishedTime(),
                    ConnectedUsers = connectedUsers
                });
        }
    }


    /// <summary>
    /// The server-side version of the invite loop, used by AddUser. The invitee also gets the
    /// current participant list, minus any entry with its own connection id.
    /// </summary>
    private async Task<RoomInviteResponse> SendInviteRequest(CallContextModel call, UnifiedMessage<CallInviteMessage> invitationMessage)
    {
        var reply = new RoomInviteResponse
        {
            HasAccepted = false
        };
        var body = invitationMessage.Body;
        var peer = invitationMessage.Dst;
        
        body.ConnectedUsers = call.Participants
            .Where(p => p.ConnectionId != peer.ConnectionId)
            .Select(p => p.EndPoint)
            .ToList();

        // Non-null responses update the result until one accepts, and then the loop stops. A
        // missing Accepted value counts as acceptance here too.
        await foreach (var responseMessage in _connectionManager.SendRequest(invitationMessage))
        {
            if (responseMessage?.Message == null)
            {
                _logger.LogWarning("User {UserId} have more than 1 online connections, one of them are bad", peer.UserId);
                continue;
            }

            if (responseMessage.Message is not UnifiedMessage<CallInviteMessage> message)
            {
                // Improper and wrong-call replies only set a failure reason and the loop moves on.
                // A reason set this way stays in the result even if a later reply accepts.
                reply.FailureReason = FailureReason.ImproperMessage;
                continue;
            }
            
            reply.ResponseMessage = message;
            var responseBody = message.Body;
            if (responseBody.CallId != call.CallId)
            {
                reply.FailureReason = FailureReason.WrongRoomId;
                continue;
            }

            if (responseBody.Accepted ?? true)
            {
                reply.HasAccepted = true;
                break;
            }
        }
        
        return reply;
    }

    /// <summary>
    /// Sends CALL_STATUS_CHANGED with no source endpoint. GetCall uses it to tell a requester that
    /// an unknown call is Finished.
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
   
    #region HelperMethods
    
    private async Task<CallContextModel?> GetCall<T>(ConnectionMessage<T> request, bool getParticipantMediaState = false)
        where T : CallMessage
    {
        // Every message handled through GetCall derives from CallMessage, so the call id comes
        // from the body. A missing body or call id gets a bad request reply.
        var callId = request.Message.Body?.CallId;
        if (callId == null)
        {
            await request.Connection.ReplyBadRequest(request.Message, new ExceptionMessage
            {
                Details = "Invalid message for call"
            });
            return null;
        }

        var call = await _callService.GetAsync(callId.Value, getParticipantMediaState);

        // An unknown call is reported twice: a Finished status event to the requesting connection,
        // then a call expiry error as the reply to the request.
        if (call == null)
        {
            var requester = new MessageEndPoint
            {
                ConnectionId = request.Connection.ConnectionId,
                UserId = request.Connection.UserId
            };
            await NotifyCallStatusChanged(requester, callId.Value, CallStatus.Finished);
            await request.Connection.ReplyBadRequest(request.Message, new CallExpiryExceptionMessage { CallId = callId.Value });
            return null;
        }

        return call;
    }
    
    #endregion
}
