/*
 * Signals that a user is typing in a room; the obsolete Type field defaults to 1.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

public class ChatTypingNotification : MellerexMessage
{
    [ObsoleteAttribute("XS-44718; keeping for old devices (version < 2026.1.0)")]
    public int Type { get; set; } = 1;
    public Guid RoomId { get; set; }
    public Guid Src { get; set; }
}
