/*
 * A chat message carrying a session event with an optional target, duration and resource; the
 * obsolete Content starts as an empty string rather than null.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

public class EventChatMessage : ChatMessage
{
    public InLineSessionEvent EventType { get; set; }
    public Guid? TargetId { get; set; }
    public long? Duration { get; set; }
    public string ResourceId { get; set; }

    [ObsoleteAttribute("Added for backward compatibility with XCA version < 2026.1.0")]
    public string Content { get; set; } = string.Empty;
}
