/*
 * Receives room events published through MediatR and forwards selected ones to the room service.
 * Every handler finishes synchronously and returns a completed task without awaiting anything.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.BackgroundServices;

public class RoomEventListener(IRoomService roomService, ILogger<RoomEventListener> logger) :
    INotificationHandler<ParticipantJoinedEvent>,
    INotificationHandler<RoomRemovedEvent>,
    INotificationHandler<RoomParticipantAddedEvent>,
    INotificationHandler<RoomParticipantsRemovedEvent>,
    INotificationHandler<RoomSupportChannelChangedEvent>
{
    /// <summary>
    /// Logs each join at debug level but forwards only joins of type Mellerex. Other join types
    /// stop after the log line.
    /// </summary>
    public Task Handle(ParticipantJoinedEvent notification, CancellationToken cancellationToken)
    {
        // UserId may be null and is logged as given.
        logger.LogUserJoinedRoom(notification.UserId, notification.RoomId, notification.JoinType);

        if (notification.JoinType == JoinType.Mellerex)
        {
            roomService.NotifyUserJoined(notification);
        }

        return Task.CompletedTask;
    }

    public Task Handle(RoomRemovedEvent notification, CancellationToken cancellationToken)
    {
        // A null IsRemoteEvent counts as false, so only events explicitly flagged remote are
        // forwarded. The same check guards the participant added and participants removed
        // handlers.
        if (notification.IsRemoteEvent ?? false)
        {
            roomService.NotifyRoomRemoved(notification);
        }

        return Task.CompletedTask;
    }

    public Task Handle(RoomParticipantAddedEvent notification, CancellationToken cancellationToken)
    {
        if (notification.IsRemoteEvent ?? false)
        {
            roomService.NotifyParticipantsAdded(notification);
        }

        return Task.CompletedTask;
    }

    public Task Handle(RoomParticipantsRemovedEvent notification, CancellationToken cancellationToken)
    {
        if (notification.IsRemoteEvent ?? false)
        {
            roomService.NotifyParticipantsRemoved(notification);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Support channel changes are forwarded whether or not the event is remote.
    /// </summary>
    public Task Handle(RoomSupportChannelChangedEvent notification, CancellationToken cancellationToken)
    {
        roomService.NotifyRoomSupportChannelChanged(notification);

        return Task.CompletedTask;
    }
}

[ExcludeFromCodeCoverage]
public static partial class RoomEventListenerLog
{
    /// <summary>
    /// Source-generated logging extension; the message is formatted only when debug logging is
    /// enabled.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Debug, Message = "User {UserId} joined room {RoomId} with Type {JoinType}")]
    public static partial void LogUserJoinedRoom(this ILogger logger, Guid? userId, Guid roomId, JoinType joinType);
}
