using Dratavo.Mellerex.ChatService.Entities.Contracts;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Entities.Interfaces;

public interface IMessageService
{
    Task<ChatMessage> Add(ChatMessage message);

    Task AddAttachment(ChatMessage message, Guid attachmentId);

    MessageInfo GetRoomMessageCountInfo(Guid userId, Guid roomId);

    Task<IList<ChatMessage>> UpdateChatMessagesAcknowledgement(Guid userId, MessageAckRequest messageAckRequest);

    /// <summary>
    ///   Get messages from a room.
    /// </summary>
    /// <param name="roomId">The target room Id.</param>
    /// <returns>list of messages.</returns>
    Task<IEnumerable<ChatMessage>> GetMessages(Guid roomId);
}
