/*
 * Receives inter-service notifications and one request through MediatR and forwards each to the
 * support-request, queue or auto-assignment service. The signaling server type decides which path
 * runs. XDS handles auto-assignment timeouts, presence changes and remote auto-assign requests,
 * while LANDANIX only gets its own request-change handling. Several handlers drop events flagged
 * as remote, whereas the queue handler passes only remote events to the queue service.
 */
using MediatR;
using Dratavo.Mellerex.Share.Model.Presence;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.PubSub.Contract.Requests;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.Chat.InterServerMessaging;

namespace Dratavo.Mellerex.SupportRequestService.Host.Common.Handlers;

public class InterServiceEventListener : INotificationHandler<SupportRequestChangedEvent>, 
                                         INotificationHandler<SupportQueueChangedEvent>,
                                         INotificationHandler<ParticipantsRemovedEvent>,
                                         INotificationHandler<ParticipantsRenamedEvent>,
                                         INotificationHandler<UserPresenceChangedEvent>,
                                         INotificationHandler<RoomOwnerChangedEvent>,
                                         IRequestHandler<SupportRequestAutoAssignRequest, bool>
{
    /// <summary>
    /// Read from the provider once in the constructor, so a later change to its ServerType is not
    /// seen by these handlers.
    /// </summary>
    private readonly SignalingServerType sdsType;
    private readonly ISupportRequestService supportRequestService;
    private readonly ISupportQueueService supportQueueService;
    private readonly ISupportRequestAutoAssignmentService autoAssignmentService;

    public InterServiceEventListener(ISignalingServerInfoProvider signalingServerInfoProvider,
                                     ISupportRequestService supportRequestService,
                                     ISupportQueueService supportQueueService,
                                     ISupportRequestAutoAssignmentService autoAssignmentService)
    {
        ArgumentNullException.ThrowIfNull(signalingServerInfoProvider);
        this.sdsType = signalingServerInfoProvider.ServerType;
        this.supportRequestService = supportRequestService ?? throw new ArgumentNullException(nameof(supportRequestService));
        this.supportQueueService = supportQueueService ?? throw new ArgumentNullException(nameof(supportQueueService));
        this.autoAssignmentService = autoAssignmentService ?? throw new ArgumentNullException(nameof(autoAssignmentService));
    }
    
    public async Task Handle(SupportRequestChangedEvent notification, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(notification);
        // Server types other than XDS and LANDANIX fall through the switch and nothing happens.
        switch (sdsType)
        {
            case SignalingServerType.XDS:
                // The pending auto-assignment timeout for the request is cancelled before the XDS
                // change handling runs.
                autoAssignmentService.CancelAutoAssignmentTimeout(notification.SupportRequest);
                await supportRequestService.HandleSupportRequestEventXds(notification.SupportRequest);
                break;
            case SignalingServerType.LANDANIX:
                await supportRequestService.HandleSupportRequestEventLandanix(notification.SupportRequest);
                break;
        }
    }

    public async Task Handle(SupportQueueChangedEvent notification, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(notification);
        // A null flag counts as not remote. Every queue change except a move to Closed is passed
        // to the auto-assignment service, whether or not it is remote.
        if(notification.IsRemoteEvent == true)
            await supportQueueService.OnQueueChangedEvent(notification.QueueId, notification.NewStatus);
        if(notification.NewStatus != SupportRequestQueueStatus.Closed)
            await autoAssignmentService.OnQueueChangedEvent(notification.QueueId);
    }
    
    public async Task Handle(ParticipantsRemovedEvent notification, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(notification);
        // Only removals raised on this node are forwarded.
        if (notification?.IsRemoteEvent is true) return;
        await supportRequestService.HandleParticipantsRemoved(notification!.Participants);
    }

    public Task Handle(ParticipantsRenamedEvent notification, CancellationToken cancellationToken)
    {
        // The notification's content is not used; the service is only told that a rename happened.
        supportRequestService.HandleParticipantsRenamed();
        return Task.CompletedTask;
    }

    public async Task Handle(UserPresenceChangedEvent notification, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(notification);
        // Presence is handled only on XDS and only for events that are not remote.
        if(sdsType != SignalingServerType.XDS || notification.IsRemoteEvent is true) return;
        bool userAvailableEvent = false;
        // Each state that is not online triggers its own unavailability call, in order, while
        // online states only set a flag. For example, three online users and one offline user
        // yield one unavailable call, followed by a single available call after the loop.
        foreach (var presence in notification.States)
        {
            if (presence.Status == PresenceStatus.Online)
                userAvailableEvent = true;
            else
                await autoAssignmentService.OnTechnicianUnavailable(presence.UserId);
        }

        if(userAvailableEvent)
            autoAssignmentService.OnTechnicianAvailable();
    }

    public async Task Handle(RoomOwnerChangedEvent notification, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(notification);
        await supportRequestService.HandleRoomOwnerUpdated(notification.RoomId);
    }
    
    public async Task<bool> Handle(SupportRequestAutoAssignRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Returns true only when the request was handled here, meaning on XDS and with the request
        // flagged as remote. In every other case, false tells the sender that nothing was done.
        if (sdsType == SignalingServerType.XDS && request?.IsRemoteRequest == true)
        {
            await autoAssignmentService.HandleAutoAssignmentRequest(request.SupportRequest);
            return true;
        }
        return false;
    }
}
