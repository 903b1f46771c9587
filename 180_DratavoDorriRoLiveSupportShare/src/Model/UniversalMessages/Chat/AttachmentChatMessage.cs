/*
 * Chat message payload naming an attached file with its size and hash, and keeping an obsolete
 * Content string that is empty by default.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;

public class AttachmentChatMessage : ChatMessage
{
    public string FileName { get; set; } = null!;
    public long FileSize { get; set; }
    public string FileHash { get; set; } = null!;
    [Obsolete("Added for backward compatibility with XCA version < 2026.1.0")]
    public string Content { get; set; } = string.Empty;
}
