/*
 * Receives MediatR notifications and requests and routes them to the support-request, queue and
 * auto-assignment services. What a handler does depends on the signaling server type, which is
 * read once in the constructor. Only XDS handles presence changes and remote auto-assign requests,
 * and support-request changes go to either an XDS or a LANDANIX handler. Several handlers check
 * IsRemoteEvent, either to skip events that came from another server or to act only on those.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Host.Common.Handlers
{
    public class InterServiceEventListener :
        INotificationHandler<SupportRequestChangedEvent>,
        INotificationHandler<SupportQueueChangedEvent>,
        INotificationHandler<ParticipantsRemovedEvent>,
        INotificationHandler<ParticipantsRenamedEvent>,
        INotificationHandler<UserPresenceChangedEvent>,
        INotificationHandler<RoomOwnerChangedEvent>,
        IRequestHandler<SupportRequestAutoAssignRequest, bool>,
        IRequestHandler<GetSupportRequestByRoomIdRequest, Share.Model.SupportRequest.SupportRequest>
    {
        /// <summary>
        /// Holds the same supportRequestService instance as _supportRequestService, and some
        /// handlers use this field rather than that one.
        /// </summary>
        private ISupportRequestService _requestService;

        private readonly SignalingServerType _serverType;
        private readonly ISupportRequestService _supportRequestService;
        private readonly ISupportQueueService _queueService;
        private readonly ISupportRequestAutoAssignmentService _autoAssignmentService;

        public InterServiceEventListener(ISignalingServerInfoProvider signalingServerInfoProvider,
            ISupportRequestService supportRequestService,
            ISupportQueueService supportQueueService,
            ISupportRequestAutoAssignmentService autoAssignmentService)
        {
            _requestService = supportRequestService;
            if (signalingServerInfoProvider is null) throw new ArgumentNullException(nameof(signalingServerInfoProvider));
            // The server type is copied once here, and every handler branches on this stored
            // value.
            _serverType = signalingServerInfoProvider.ServerType;
            _supportRequestService = _requestService ?? throw new ArgumentNullException(nameof(supportRequestService));
            _queueService = supportQueueService ?? throw new ArgumentNullException(nameof(supportQueueService));
            _autoAssignmentService = autoAssignmentService ?? throw new ArgumentNullException(nameof(autoAssignmentService));
        }

        public async Task Handle(SupportRequestChangedEvent notification, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(notification, nameof(notification));

            // Server types other than XDS and LANDANIX ignore this event.
            switch (_serverType)
            {
                case SignalingServerType.XDS:
                    // On XDS the pending auto-assignment timeout for this request is cancelled
                    // before the XDS change handler runs.
                    _autoAssignmentService.CancelAutoAssignmentTimeout(notification.SupportRequest);
                    await _supportRequestService.HandleSupportRequestEventXds(notification.SupportRequest);
                    break;
                case SignalingServerType.LANDANIX:
                    await _supportRequestService.HandleSupportRequestEventLandanix(notification.SupportRequest);
                    break;
            }
        }

        public async Task Handle(SupportQueueChangedEvent notification, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(notification, nameof(notification));

            // Only queue changes reported by another server are passed to the queue service, while
            // local changes skip this step.
            if (notification.IsRemoteEvent is true)
            {
                await _queueService.OnQueueChangedEvent(notification.QueueId, notification.NewStatus);
            }

            // Any status other than Paused, whether the event is remote or local, triggers an
            // auto-assignment check for that queue.
            if (notification.NewStatus != Share.Model.SupportRequest.SupportRequestQueueStatus.Paused)
            {
                await _autoAssignmentService.OnQueueChangedEvent(notification.QueueId);
            }
        }

        public async Task Handle(ParticipantsRemovedEvent notification, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(notification, nameof(notification));

            // Removals reported by another server are ignored, so only local removals reach
            // HandleParticipantsRemoved.
            if (notification is { IsRemoteEvent: true })
            {
                return;
            }

            await _supportRequestService.HandleParticipantsRemoved(notification.Participants);
        }

        public Task Handle(ParticipantsRenamedEvent notification, CancellationToken cancellationToken)
        {
            // The notification's content is not read, so the call is the same for every rename
            // event.
            _supportRequestService.HandleParticipantsRenamed();
            return Task.CompletedTask;
        }

        public async Task Handle(UserPresenceChangedEvent notification, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(notification, nameof(notification));

            // Presence is processed only on an XDS server and only for events raised locally.
            if (_serverType != SignalingServerType.XDS || notification.IsRemoteEvent is true)
            {
                return;
            }

            // Each non-Available user is handled at once, while Available users only set this
            // flag, so OnTechnicianAvailable runs at most once per event. For example, states
            // [Available, non-Available, Available] give one OnTechnicianUnavailable call and then
            // one OnTechnicianAvailable call.
            var userAvailableEvent = false;
            foreach (var presence in notification.States)
            {
                if (presence.Status == Share.Model.Presence.PresenceStatus.Available)
                {
                    userAvailableEvent = true;
                }
                else
                {
                    await _autoAssignmentService.OnTechnicianUnavailable(presence.UserId);
                }
            }

            if (userAvailableEvent)
            {
                _autoAssignmentService.OnTechnicianAvailable();
            }
        }

        public async Task Handle(RoomOwnerChangedEvent notification, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(notification, nameof(notification));
            await _requestService.HandleRoomOwnerUpdated(notification.RoomId);
        }

        public async Task<bool> Handle(SupportRequestAutoAssignRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));

            // Returns true only when an XDS server handles a remote request. Any other combination
            // does nothing and returns false.
            if (_serverType == SignalingServerType.XDS && request is { IsRemoteRequest: true })
            {
                await _autoAssignmentService.HandleAutoAssignmentRequest(request.SupportRequest);
                return true;
            }

            return false;
        }

        public async Task<Share.Model.SupportRequest.SupportRequest> Handle(GetSupportRequestByRoomIdRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            // Wraps the room id in a one-element array for the batch lookup and returns the first
            // active request found, or the default when the room has none.
            return (await _requestService.GetActiveSupportRequestByRooms(new[] { request.RoomId })).FirstOrDefault();
        }
    }
}
