/*
 * Lists unread and on-hold message ids, serialized under the short JSON names ur and oh.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

public class MessageInfo
{
    [JsonPropertyName("ur")] public IEnumerable<Guid> UnReadMessageIds { get; set; }

    [JsonPropertyName("oh")] public IEnumerable<Guid> OnHoldMessageIds { get; set; }
}
