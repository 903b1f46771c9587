using System;
using System.Collections.Generic;
using Dratavo.Mellerex.Share.Model.Room;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatArchiveRoom
    {
        public Guid RoomId { get; set; }
        public RoomType RoomType { get; set; }
        public string RoomName { get; set; }

        /// <summary>
        /// Actual creation time of Room, used to archive rooms has same name.
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Status updated time to 'Close', used to calculate actual closed time when restore rooms.
        /// </summary>
        public DateTime DeletionTime { get; set; }
        public IList<Guid> Participants { get; set; }
        public ChatMessage DisplayMessage { get; set; }
    }
}
