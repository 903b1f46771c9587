/*
 * Handles room-removed notifications by passing the room id to
 * ISupportRequestService.HandleRoomClosure. Only removals raised locally are handled, and events
 * marked remote return without any action.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Host.Common.Handlers
{
    public class RoomEventListener : INotificationHandler<RoomRemovedEvent>
    {
        private ISupportRequestService _requestService;

        public RoomEventListener(ISupportRequestService requestService)
        {
            _requestService = requestService;
        }

        public async Task Handle(RoomRemovedEvent notification, CancellationToken cancellationToken)
        {
            if (notification.IsRemoteEvent is true)
            {
                return;
            }

            await _requestService.HandleRoomClosure(notification.RoomId);
        }
    }
}
