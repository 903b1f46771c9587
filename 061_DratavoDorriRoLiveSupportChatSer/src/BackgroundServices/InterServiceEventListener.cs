/*
 * Turns room, call and attachment notifications delivered through MediatR into room-manager calls
 * and in-line session events recorded in the chat room. The handlers for participant additions,
 * participant removals, room removal and attachments return early when IsRemoteEvent is true,
 * while the room-created, call, owner-change and transfer handlers have no such check. Participant
 * changes first update membership and republish the participant list through the room manager,
 * then send one session event per affected user unless IsTransfer is true. The transfer handler
 * queries the mediator for the room's support request and emits nothing when none is found.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Host.Common.BackgroundServices;

public class InterServiceEventListener : INotificationHandler<RoomParticipantAddedEvent>,
        INotificationHandler<RoomParticipantsRemovedEvent>,
        INotificationHandler<RoomCreatedEvent>,
        INotificationHandler<RoomRemovedEvent>,
        INotificationHandler<ChatAttachmentUploadedEvent>,
        INotificationHandler<CallStartedEvent>,
        INotificationHandler<CallMissedEvent>,
        INotificationHandler<CallEndedEvent>,
        INotificationHandler<RoomOwnerChangedEvent>,
        INotificationHandler<RoomTransferredEvent>
{
    private ILogger<InterServiceEventListener> _logger;
    /// <summary>
    /// Used for invitations, participant-list publishing and room teardown.
    /// </summary>
    private readonly IRoomManagerService _roomManager;
    /// <summary>
    /// Receives every in-line session event and the attachment records.
    /// </summary>
    private readonly IChatRoomService _chatRoomService;
    /// <summary>
    /// Used only to send the support-request lookup in the transfer handler.
    /// </summary>
    private readonly IMediator _mediator;


    public InterServiceEventListener(ILogger<InterServiceEventListener> logger, IRoomManagerService roomManager,
        IChatRoomService chatRoomService, IMediator mediator)
    {
        _logger = logger;
        _roomManager = roomManager;
        _chatRoomService = chatRoomService;
        _mediator = mediator;
    }

    public async Task Handle(RoomParticipantAddedEvent @event, CancellationToken cancellationToken)
    {
        // Any value other than true lets the event through.
        if (@event.IsRemoteEvent == true) return;

        var roomId = @event.RoomId;

        _logger.LogDebug("Handle RoomParticipantAddedEvent: room ID {RoomId}", roomId);

        if (@event.Participants != null)
        {
            await _roomManager.InviteRoomParticipants(roomId, @event.Participants.Select(x => x.UserId));
        }

        // Runs even when Participants is null, so listeners still get the current list.
        await _roomManager.PublishRoomParticipants(roomId);

        // A transfer still invites and republishes, but writes no invitation messages into the
        // room.
        if (@event.Participants == null || @event.IsTransfer == true) return;

        // Each invitation is attributed to RequesterId, so one event carrying three users yields
        // three ParticipantInvited entries.
        foreach (var participant in @event.Participants)
        {
            await _chatRoomService.SendInLineSessionEvent(roomId, @event.RequesterId,
                new RoomEventPayload
                {
                    EventType = InLineSessionEvent.ParticipantInvited,
                    TargetId = participant.UserId
                });
        }
    }

    public async Task Handle(RoomParticipantsRemovedEvent @event, CancellationToken cancellationToken)
    {
        if (@event.IsRemoteEvent == true) return;

        var roomId = @event.RoomId;

        _logger.LogDebug("Handle RoomParticipantRemovedEvent: room ID {RoomId}", roomId);

        // Republishing happens before the null and transfer checks, so it runs for every local
        // removal.
        await _roomManager.PublishRoomParticipants(roomId);

        if (@event.Participants == null) return;

        if (@event.IsTransfer == true) return;

        var requesterId = @event.RequesterId;

        foreach (var participantId in @event.Participants)
        {
            // Example: if requester A removes B, the event is ParticipantExcluded with TargetId B.
            // If A removes A, or RequesterId is null, it is ParticipantLeft with a null TargetId.
            var isRequesterLeaving = participantId == requesterId;

            await _chatRoomService.SendInLineSessionEvent(roomId, @event.RequesterId,
                new RoomEventPayload
                {
                    EventType = isRequesterLeaving || requesterId == null
                        ? InLineSessionEvent.ParticipantLeft
                        : InLineSessionEvent.ParticipantExcluded,
                    TargetId = !isRequesterLeaving && requesterId is not null
                        ? participantId
                        : null
                });
        }
    }

    /// <summary>
    /// Sends RoomCreated before any invitations and even when Participants is null.
    /// </summary>
    public async Task Handle(RoomCreatedEvent @event, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Handle RoomCreatedEvent, room ID {RoomId}", @event.RoomId);

        await _chatRoomService.SendInLineSessionEvent(@event.RoomId, @event.OwnerId,
            new RoomEventPayload { EventType = InLineSessionEvent.RoomCreated });

        if (@event.Participants == null) return;

        // Invitations are skipped when no participant list came with the event.
        await _roomManager.InviteRoomParticipants(@event.RoomId, @event.Participants.Select(x => x.UserId));
    }

    public async Task Handle(RoomRemovedEvent @event, CancellationToken cancellationToken)
    {
        if (@event.IsRemoteEvent == true) return;

        var roomId = @event.RoomId;

        _logger.LogDebug("Handle RoomRemovedEvent, room ID {RoomId}", roomId);

        // The only handler here that passes the cancellation token on to the service.
        await _roomManager.HandleRoomRemoved(roomId, cancellationToken);
    }

    public async Task Handle(ChatAttachmentUploadedEvent @event, CancellationToken cancellationToken)
    {
        if (@event.IsRemoteEvent == true) return;

        _logger.LogDebug("Handle ChatAttachmentUploadedEvent, room ID {RoomId}, file {FileName}",
            @event.RoomId, @event.FileName);

        // File name, size and hash are handed over unchanged, attributed to the uploading user.
        await _chatRoomService.AddAttachment(@event.RoomId, @event.UserId,
            @event.FileName, @event.FileSize, @event.FileHash);
    }

    public async Task Handle(CallStartedEvent @event, CancellationToken cancellationToken)
    {
        // A call event without a requester is dropped without logging.
        if (@event.RequesterId != null)
        {
            await _chatRoomService.SendInLineSessionEvent(@event.RoomId, @event.RequesterId,
                new RoomEventPayload { EventType = InLineSessionEvent.CallStarted });
        }
    }

    public async Task Handle(CallMissedEvent @event, CancellationToken cancellationToken)
    {
        if (@event.RequesterId != null)
        {
            await _chatRoomService.SendInLineSessionEvent(@event.RoomId, @event.RequesterId,
                new RoomEventPayload { EventType = InLineSessionEvent.CallMissed });
        }
    }

    public async Task Handle(CallEndedEvent @event, CancellationToken cancellationToken)
    {
        if (@event.RequesterId != null)
        {
            // The call length is copied from DurationSec into the payload's Duration.
            await _chatRoomService.SendInLineSessionEvent(@event.RoomId, @event.RequesterId,
                new RoomEventPayload { EventType = InLineSessionEvent.CallEnded, Duration = @event.DurationSec });
        }
    }

    public async Task Handle(RoomOwnerChangedEvent @event, CancellationToken cancellationToken)
    {
        if (@event.RequesterId != null)
        {
            // TargetId carries the event's UserId; the requester is recorded as the author.
            await _chatRoomService.SendInLineSessionEvent(@event.RoomId, @event.RequesterId,
                new RoomEventPayload { EventType = InLineSessionEvent.ChangedRoomOwner, TargetId = @event.UserId });
        }
    }

    public async Task Handle(RoomTransferredEvent @event, CancellationToken cancellationToken)
    {
        // Both the acting user and the target are required for a transfer message.
        if (@event.RequesterId == null || @event.TargetId == null) return;
        
        // The room's support request is fetched so its PubId can be attached to the message.
        var supportRequest = await _mediator.Send(
            new GetSupportRequestByRoomIdRequest { RoomId = @event.RoomId },
            cancellationToken);

        // A room with no support request produces no transfer event.
        if (supportRequest == null)
        {
            return;
        }
        
        // The payload combines the target user with the support request's PubId as ResourceId.
        await _chatRoomService.SendInLineSessionEvent(@event.RoomId, @event.RequesterId,
            new RoomEventPayload
            {
                EventType = InLineSessionEvent.RoomTransferred, TargetId = @event.TargetId,
                ResourceId = supportRequest.PubId
            });
    }
}
