/*
 * Removes rooms and closes new support requests when chat features are switched off, and does
 * nothing while both ad hoc chat and support requests stay enabled. Otherwise it starts room
 * removal through the room service with the negated flags. If support requests are disabled, it
 * also closes all new requests through the support request service. The returned task completes
 * once both have finished. Support channel changes are accepted but have no effect.
 */
using Dratavo.Mellerex.Integration.Common;
using Dratavo.Mellerex.RoomService.Common.Services;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;

namespace Dratavo.Mellerex.Integration.Xds.Services
{
    public class ChatConfigurationHandler : IChatConfigurationHandler
    {
        private readonly IRoomService _roomService;
        private readonly ISupportRequestService _supportRequestService;

        public ChatConfigurationHandler(IRoomService roomService, ISupportRequestService supportRequestService)
        {

            _roomService = roomService;
            _supportRequestService = supportRequestService;
        }

        public Task HandleChatConfigurationChanged(bool IsAdhocEnabled, bool IsSrEnabled)
        {
            if (IsAdhocEnabled && IsSrEnabled)
            {
                // Default values on DB - No action required
                return Task.CompletedTask;
            }

            // Example: IsAdhocEnabled false and IsSrEnabled true gives RemoveAllRoomsAsync(true,
            // false), and the support request slot is an already completed task.
            return Task.WhenAll(new List<Task>{
                    HandleRoomConfigurationChange(!IsAdhocEnabled, !IsSrEnabled),
                    IsSrEnabled ? Task.CompletedTask : CloseSupportRequests(),
                });
        }

        public Task HandleSupportChannelChanged(int supportChannel)
        {
            // Every channel value is ignored.
            return Task.CompletedTask;
        }

        private Task HandleRoomConfigurationChange(bool closeAdhoc, bool closeScheduled)
        {
            return _roomService.RemoveAllRoomsAsync(closeAdhoc, closeScheduled);
        }

        private Task CloseSupportRequests()
        {
            return _supportRequestService.CloseAllNewRequests();
        }
    }
}
