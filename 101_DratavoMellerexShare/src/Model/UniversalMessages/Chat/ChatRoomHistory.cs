/*
 * Summarizes one room for a history list: its id, name, type, display message, unread and on-hold
 * message ids, status, participants, user status and support channel.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Mellerex.Share.Model.Room;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatRoomHistory
    {
        /// <summary>
        /// The short JSON property names match those of ChatJoinRoomResponse; Name has no attribute
        /// and is written under its own property name.
        /// </summary>
        [JsonPropertyName("id")]
        public Guid RoomId { get; set; }
        public string Name { get; set; }
        [JsonPropertyName("rt")]
        public RoomType RoomType { get; set; }
        [JsonPropertyName("dm")]
        public ChatMessage DisplayMessage { get; set; }
        [JsonPropertyName("mi")]
        public MessageInfo MessageInfo { get; set; }
        [JsonPropertyName("st")]
        public ChatRoomStatus ChatRoomStatus { get; set; }
        [JsonPropertyName("pcts")]
        public IEnumerable<Guid> Participants { get; set; } = new List<Guid>();
        [JsonPropertyName("us")]
        public UserStatus UserStatus { get; set; }
        [JsonPropertyName("sc")]
        public SupportRequest.SupportChannel SupportChannel { get; set; }
    }
}
