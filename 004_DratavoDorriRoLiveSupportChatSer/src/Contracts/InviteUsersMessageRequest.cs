/*
 * Carries the user ids to invite, the target room id and whether to add the caller.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts
{
    public class InviteUsersMessageRequest
    {
        public Guid[] UserIds { get; set; }

        public Guid RoomId { get; set; }

        public bool AddCaller { get; set; }

        /// <summary>
        /// If a request sets no constraints, both caller-only restrictions default to false.
        /// </summary>
        public RoomConstraints Constraints { get; set; } = new()
        {
            OnlyAllowCallerClose = false,
            OnlyAllowCallerInvite = false
        };
    }
}
