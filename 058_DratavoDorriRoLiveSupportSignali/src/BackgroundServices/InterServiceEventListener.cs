/*
 * Handles MediatR notifications about removed participants, removed rooms, participants removed
 * from a room, and changed session configuration. Each handler forwards the event's ids to the
 * connection manager or the file transfer service, and it completes only when every forwarded call
 * has completed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Host.Common.BackgroundServices
{
    public class InterServiceEventListener : 
        INotificationHandler<ParticipantsRemovedEvent>,
        INotificationHandler<RoomRemovedEvent>,
        INotificationHandler<RoomParticipantsRemovedEvent>,
        INotificationHandler<SessionConfigurationChangedEvent>
    {
        private readonly IConnectionManager connectionManager;
        private readonly IFileTransferService fileTransferService;

        public InterServiceEventListener(IConnectionManager connectionManager, IFileTransferService fileTransferService)
        {
            this.connectionManager = connectionManager;
            this.fileTransferService = fileTransferService;
        }

        public async Task Handle(ParticipantsRemovedEvent notification, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(notification);
            // Connection removal starts for every listed participant at once, and WhenAll waits
            // for all of them. If any removal fails, the handler faults after the rest finish. An
            // empty list completes immediately.
            await Task.WhenAll(notification.Participants.Select(user => connectionManager.RemoveUserConnections(user.UserId)));
        }

        public async Task Handle(RoomRemovedEvent notification, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(notification);
           // Only the room id is passed, so the file transfer service decides what closing the
           // room does to its sessions.
           await fileTransferService.OnRoomClosed(notification.RoomId);
        }

        public async Task Handle(RoomParticipantsRemovedEvent notification, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(notification);
            // Each removed user id is paired with the event's single RoomId, and the calls run
            // concurrently. For example, two ids produce two OnRoomParticipantRemoved calls on the
            // same room.
            await Task.WhenAll(notification.Participants.Select(userId => fileTransferService.OnRoomParticipantRemoved(notification.RoomId, userId)));
        }

        public async Task Handle(SessionConfigurationChangedEvent notification, CancellationToken cancellationToken)
        {
            // The notification's contents are never read and it is not null-checked; the event
            // only triggers a reload of attachment settings.
            await fileTransferService.UpdateAttachmentsSettings();
        }
    }
}
