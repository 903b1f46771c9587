/*
 * Asks for a room's message history; the nullable MessageId, BatchSize and IsFetchingPastMessages
 * let the caller omit them.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Entities.Contracts;

public class RoomMessagesHistoryRequest
{
    public Guid TargetId { get; set; }

    public GroupType GroupType { get; set; }

    public Guid? MessageId { get; set; }

    public int? BatchSize { get; set; }

    public bool? IsFetchingPastMessages { get; set; }
}
