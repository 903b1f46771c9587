/*
 * Declares chat message operations that are keyed by room: reading a message with its status,
 * reading the latest message, inserting a message, and moving a room's messages to the archive.
 */
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;

public interface IChatMessageDataProvider
{
    Task<ChatMessageWithStatusData?> GetByRoomAsync(Guid roomId, CancellationToken cancellationToken);
    Task<ChatMessageWithStatusData?> GetLatestMessage(Guid roomId, CancellationToken cancellationToken);
    Task<int> InsertAsync(ChatMessageData value, CancellationToken cancellationToken);
    /// <summary>
    /// Works on a whole room and returns no result, so the caller learns of completion only from
    /// the awaited task.
    /// </summary>
    Task MoveToArchiveAsync(Guid roomId, CancellationToken cancellationToken);
}
