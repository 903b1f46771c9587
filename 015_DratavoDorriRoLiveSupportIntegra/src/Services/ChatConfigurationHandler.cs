/*
 * Reacts to chat setting changes by removing rooms for the chat kinds that were switched off and,
 * when support requests are disabled, closing all new support requests. Room removal and request
 * closing run concurrently, and the returned task completes when both finish. Support channel
 * changes are accepted but trigger no work.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services
{
    public class ChatConfigurationHandler : IChatConfigurationHandler
    {
        private IRoomService roomService;
        private readonly ISupportRequestService supportRequestService;

        public ChatConfigurationHandler(IRoomService roomService,
            ISupportRequestService supportRequestService)
        {
            this.roomService = roomService;
            this.supportRequestService = supportRequestService;
        }

        public Task HandleChatConfigurationChanged(bool IsAdhocEnabled, bool IsSrEnabled)
        {
            // When both kinds are enabled nothing needs removing, so neither service is called.
            if (IsAdhocEnabled && IsSrEnabled)
            {
                return Task.CompletedTask;
            }

            // For example, ad hoc disabled with support requests enabled passes (true, false) to
            // room removal and substitutes a completed task for request closing.
            return Task.WhenAll(new List<Task>
            {
                RemoveDisabledChats(!IsAdhocEnabled, !IsSrEnabled),
                !IsSrEnabled ? RemoveAllSrRequests() : Task.CompletedTask,
            });
        }

        public Task HandleSupportChannelChanged(int supportChannel)
        {
            return Task.CompletedTask;
        }

        private Task RemoveDisabledChats(bool isAdhoc, bool isSupport)
        {
            return roomService.RemoveAllRoomsAsync(isAdhoc, isSupport);
        }

        private Task RemoveAllSrRequests()
        {
            return supportRequestService.CloseAllNewRequests();
        }
    }
}
