/*
 * Handles MediatR notifications about joins, room removal, participant changes and support channel
 * changes by handing them to the shared room service. Some are filtered first: joins by join type,
 * and three room events by their remote flag. Each handler calls the service without awaiting it
 * and returns an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.RoomService.Common.Services;
using Dratavo.Mellerex.Share.PubSub.Contract;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;

namespace Dratavo.Mellerex.RoomService.Host.Common.BackgroundServices;

public class RoomEventListener:
    INotificationHandler<ParticipantJoinedEvent>,
    INotificationHandler<RoomRemovedEvent>,
    INotificationHandler<RoomParticipantAddedEvent>,
    INotificationHandler<RoomParticipantsRemovedEvent>,
    INotificationHandler<RoomSupportChannelChangedEvent>
{
    private readonly IRoomService _roomService;
    private readonly ILogger<RoomEventListener> _logger;

    public RoomEventListener(IRoomService roomService, ILogger<RoomEventListener> logger)
    {
        _roomService = roomService;
        _logger = logger;
    }

    public Task Handle(ParticipantJoinedEvent notification, CancellationToken cancellationToken)
    {
        // Every join is logged before the filter below, whatever its type.
        _logger.LogUserJoinedRoom(notification.UserId, notification.RoomId, notification.JoinType);

        // Only Default joins reach the service; other join types are just logged.
        if (notification.JoinType == JoinType.Default)
        {
            _roomService.NotifyUserJoined(notification);
        }
        
        return Task.CompletedTask;
    }

    public Task Handle(RoomRemovedEvent notification, CancellationToken cancellationToken)
    {
        // Only an IsRemoteEvent of exactly true is forwarded, and any other value is ignored here;
        // the same check guards the two participant handlers below.
        if (notification.IsRemoteEvent == true)
        {
            _roomService.NotifyRoomRemoved(notification);
        }
        
        return Task.CompletedTask;
    }

    public Task Handle(RoomParticipantAddedEvent notification, CancellationToken cancellationToken)
    {
        if (notification.IsRemoteEvent == true)
        {
            _roomService.NotifyParticipantsAdded(notification);
        }
        
        return Task.CompletedTask;
    }

    public Task Handle(RoomParticipantsRemovedEvent notification, CancellationToken cancellationToken)
    {
        if (notification.IsRemoteEvent == true)
        {
            _roomService.NotifyParticipantsRemoved(notification);
        }
        
        return Task.CompletedTask;
    }

    public Task Handle(RoomSupportChannelChangedEvent notification, CancellationToken cancellationToken)
    {
        // Support channel changes are forwarded with no remote or type filter.
        _roomService.NotifyRoomSupportChannelChanged(notification);
        
        return Task.CompletedTask;
    }
}

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public static partial class RoomEventListenerLog
{
      /// <summary>
      /// Source-generated logging at Debug level; the message is only built when Debug is enabled
      /// for the logger.
      /// </summary>
      [LoggerMessage(Level = LogLevel.Debug, Message = "User {UserId} joined room {RoomId} with Type {JoinType}")]
        public static partial void LogUserJoinedRoom(this ILogger logger, Guid? userId, Guid roomId, JoinType joinType);
}
