/*
 * Forwards room-removed notifications from MediatR to the support-request service so that it
 * handles the room's closure. Events flagged as remote are skipped, so only removals raised on
 * this node reach the service.
 */
using MediatR;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;

namespace Dratavo.Mellerex.SupportRequestService.Host.Common.Handlers;

public class RoomEventListener: INotificationHandler<RoomRemovedEvent>
{
    private ISupportRequestService supportRequestService;

    public RoomEventListener(ISupportRequestService requestService)
    {
        supportRequestService = requestService;
    }
    
    public async Task Handle(RoomRemovedEvent notification, CancellationToken cancellationToken)
    {
        if (notification.IsRemoteEvent is true) return;
        await supportRequestService.HandleRoomClosure(notification.RoomId);
    }
}
