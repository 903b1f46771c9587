/*
 * Reply to a room join, giving the room's id, name, type, status, messages, unread and on-hold
 * message ids, participants and support channel, with most properties written under short JSON
 * names.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatJoinRoomResponse : MellerexMessage
    {
        [JsonPropertyName("id")]
        public Guid RoomId { get; set; }
        public string Name { get; set; }
        [JsonPropertyName("rt")]
        public RoomType RoomType { get; set; }

        /// <summary>
        /// The lists start empty, so a response that never sets them serializes [] instead of null.
        /// </summary>
        [JsonPropertyName("cm")]
        public IEnumerable<ChatMessage> ChatMessages { get; set; } = new List<ChatMessage>();

        [JsonPropertyName("mi")]
        public MessageInfo MessageInfo { get; set; }

        [JsonPropertyName("st")]
        public ChatRoomStatus ChatRoomStatus { get; set; }
        [JsonPropertyName("pcts")]
        public IEnumerable<Guid> Participants { get; set; } = new List<Guid>();
        /// <summary>
        /// This attribute still applies to SupportChannel below the blank line, so it is written as
        /// "sc".
        /// </summary>
        [JsonPropertyName("sc")]

        public SupportChannel SupportChannel { get; set; }
    }

}
