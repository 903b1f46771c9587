/*
 * Event carrying a room id and the ids of its participants.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatRoomUsersEvent : MellerexMessage
    {
        public Guid RoomId { get; set; }
        public IEnumerable<Guid> Participants { get; set; }
    }
}
