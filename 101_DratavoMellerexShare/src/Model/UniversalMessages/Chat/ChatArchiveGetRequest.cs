using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatArchiveGetRequest : MellerexMessage
    {
        /// <summary>
        /// The room id the user(device or agent) participated in.
        /// </summary>
        public Guid RoomId { get; set; }
        /// <summary>
        /// Whether to include room details in the response message.
        /// </summary>
        public bool GetRoomDetails { get; set; }
        /// <summary>
        /// Whether to include messages in the response message.
        /// </summary>
        public bool GetChatMessages { get; set; }
    }
}
