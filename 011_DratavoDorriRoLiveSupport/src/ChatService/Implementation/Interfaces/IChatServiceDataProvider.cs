/*
 * Declares chat message storage by room and by user: adding a message, reading a room's messages,
 * counts, batch acknowledgement, user history, and archiving a room.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;

public interface IChatServiceDataProvider
{
    Task AddMessage(ChatMessage message);
    /// <summary>
    /// The nullable result separates a null from an empty sequence.
    /// </summary>
    Task<IEnumerable<ChatMessage>?> GetMessagesByRoomId(Guid roomId);
    Task<MessageInfo?> GetCountInfo(Guid userId, Guid roomId);

    /// <summary>
    /// Applies one status to every id in messageIds for the given user and returns chat messages.
    /// </summary>
    Task<IEnumerable<ChatMessage>> BatchingAckMessages(Guid userId, IEnumerable<Guid> messageIds, MessageAckStatus status);

    Task<List<ChatRoomHistory>?> GetUserHistory(Guid userId);

    Task MoveToArchive(Guid roomId, CancellationToken cancellationToken);
}
