/*
 * Describes a chat room as a mutable data object, combining room identity, type and status with
 * optional message info and an optional support channel.
 */
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Entities.Contracts;

public class ChatRoomContract
{
    public Guid RoomId { get; set; }
    
    public string? Name { get; set; }

    public RoomType RoomType { get; set; }

    public MessageInfo? MessageInfo { get; set; }

    public GroupType GroupType { get; set; }

    public ChatRoomStatus ChatRoomStatus { get; set; }

    public SupportChannel? SupportChannel { get; set; }

    /// <summary>
    /// Participants and ChatMessages start as empty lists, so they stay non-null unless a caller
    /// assigns null.
    /// </summary>
    public IEnumerable<Guid> Participants { get; set; } = new List<Guid>();
    
    public IEnumerable<ChatMessage> ChatMessages { get; set; } = new List<ChatMessage>();
}
