using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.ChatService.Entities.Interfaces;
using Dratavo.Mellerex.ChatService.Implementation.Interfaces;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;

namespace Dratavo.Mellerex.ChatService.Host.Common.BackgroundServices;

/// <summary>
/// Background service that handles inter-service events.
/// It listens for events from other services and performs actions accordingly.
/// </summary>
public class InterServiceEventListener : INotificationHandler<RoomParticipantAddedEvent>,
    INotificationHandler<RoomParticipantsRemovedEvent>,
    INotificationHandler<RoomCreatedEvent>,
    INotificationHandler<RoomRemovedEvent>,
    INotificationHandler<ChatAttachmentUploadedEvent>
{
    private readonly ILogger<InterServiceEventListener> _logger;
    private readonly IRoomManagerService _roomManager;
    private readonly IChatRoomService _chatRoomService;

    /// <summary>
    /// Initializes a new instance of the <see cref="InterServiceEventListener"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="roomManager"><see cref="IRoomManagerService"/></param>
    /// <param name="chatRoomService"><see cref="IChatRoomService"/></param>
    public InterServiceEventListener(ILogger<InterServiceEventListener> logger, IRoomManagerService roomManager,
        IChatRoomService chatRoomService)
    {
        _logger = logger;
        _roomManager = roomManager;
        _chatRoomService = chatRoomService;
    }

    /// <inheritdoc />
    /// <remarks>
    /// Called when a participant is added to a room.
    /// </remarks>
    public async Task Handle(RoomParticipantAddedEvent @event, CancellationToken cancellationToken)
    {
        if (@event.IsRemoteEvent == true) return;

        var roomId = @event.RoomId;
        _logger.LogDebug("Handle RoomParticipantAddedEvent: room ID {RoomId}", roomId);

        if (@event.Participants != null)
            // Invite the new participant(s) to join the chat room on the current service.
            await _roomManager.InviteRoomParticipants(roomId, @event.Participants.Select(x => x.UserId));

        await _roomManager.PublishRoomParticipants(roomId);
    }

    /// <inheritdoc />
    /// <remarks>
    /// Called when a participant is removed from a room. Notify the users about the updated participant list.
    /// </remarks>
    public Task Handle(RoomParticipantsRemovedEvent @event, CancellationToken cancellationToken)
    {
        if (@event.IsRemoteEvent == true) return Task.CompletedTask;

        var roomId = @event.RoomId;
        _logger.LogDebug("Handle RoomParticipantRemovedEvent: room ID {RoomId}", roomId);

        return _roomManager.PublishRoomParticipants(roomId);
    }

    /// <inheritdoc />
    /// <remarks>
    /// Called when a room is created. Invite participants to the new room.
    /// </remarks>
    public async Task Handle(RoomCreatedEvent @event, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Handle RoomCreatedEvent, room ID {RoomId}", @event.RoomId);

        if (@event.IsP2P)
        {
            _logger.LogDebug("Handle RoomCreatedEvent: room {RoomId} is P2P, skipping inviting users", @event.RoomId);
            return;
        }

        if (@event.Participants == null) return;

        // Invite participants to the new room. They will need to join the room to access the chat.
        await _roomManager.InviteRoomParticipants(@event.RoomId, @event.Participants.Select(x => x.UserId));
    }

    /// <inheritdoc />
    /// <remarks>
    /// Called when a room has been removed. Remove the room database records.
    /// </remarks>
    public async Task Handle(RoomRemovedEvent @event, CancellationToken cancellationToken)
    {
        if (@event.IsRemoteEvent == true) return;

        var roomId = @event.RoomId;
        _logger.LogDebug("Handle RoomRemovedEvent, room ID {RoomId}", roomId);

        await _roomManager.HandleRoomRemoved(roomId, cancellationToken);
    }

    /// <inheritdoc />
    /// <remarks>
    /// Called when a chat file has been uploaded to notify the room participants.
    /// </remarks>
    public async Task Handle(ChatAttachmentUploadedEvent @event,
        CancellationToken cancellationToken)
    {
        if (@event.IsRemoteEvent == true) return;

        _logger.LogDebug("Handle ChatAttachmentUploadedEvent, room ID {RoomId}, file {FileName}",
            @event.RoomId, @event.FileName);
        
        await _chatRoomService.AddAttachment(@event.RoomId, @event.UserId, @event.FileName, @event.FileSize,
            @event.FileHash);
    }
}
