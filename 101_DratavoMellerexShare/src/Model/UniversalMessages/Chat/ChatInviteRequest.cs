/*
 * Invites a set of users, given by id, to a room.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatInviteRequest : MellerexMessage
    {
        public Guid[] UserIds { get; set; }
        public Guid RoomId { get; set; }
        /// <summary>
        /// Defaults to a RoomConstraints with both flags false, so Constraints is not null unless
        /// it is set to null.
        /// </summary>
        public RoomConstraints Constraints { get; set; } = new RoomConstraints { OnlyAllowCallerClose = false, OnlyAllowCallerInvite = false };

        public bool AddCaller { get; set; }
    }
}
