/*
 * Groups the ids of unread and on-hold messages, serialized as "ur" and "oh" by System.Text.Json.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class MessageInfo
    {
        [JsonPropertyName("ur")]
        public IEnumerable<Guid> UnReadMessageIds { get; set; }
        [JsonPropertyName("oh")]
        public IEnumerable<Guid> OnHoldMessageIds { get; set; }
    }
}
