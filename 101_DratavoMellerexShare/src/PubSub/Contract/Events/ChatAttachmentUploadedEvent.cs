/*
 * Event describing a file a user uploaded in a room's chat, with its name, size and hash string.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class ChatAttachmentUploadedEvent : BaseEvent
{
    public Guid RoomId { get; set; }

    public Guid UserId { get; set; }

    public string FileName { get; set; }

    public ulong FileSize { get; set; }

    public string FileHash { get; set; }
}
