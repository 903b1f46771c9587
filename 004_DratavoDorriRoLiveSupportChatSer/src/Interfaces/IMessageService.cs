using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;

/// <summary>
///     Abstracts the message service that persists messages to the database.
/// </summary>
public interface IMessageService
{
    /// <summary>
    ///     Adds new message to the database.
    /// </summary>
    /// <param name="message">The message to add.</param>
    /// <returns>The task to await.</returns>
    Task Add(ChatMessage message);

    /// <summary>
    ///     Gets the total message count in the group chat as well as the unread message count by the current user in the group chat.
    /// </summary>
    /// <param name="userId">The user id.</param>
    /// <param name="roomId">The room id.</param>
    /// <returns>The overall message count.</returns>
    MessageInfo GetRoomMessageCountInfo(Guid userId, Guid roomId);

    /// <summary>
    ///     Updates message acknowledgment status.
    /// </summary>
    /// <param name="userId">The user id.</param>
    /// <param name="messageAckRequest">The message acknowledgement request.</param>
    Task<IList<ChatMessage>> UpdateChatMessagesAcknowledgement(Guid userId, MessageAckRequest messageAckRequest);

    /// <summary>
    ///     Gets the messages for the group.
    /// </summary>
    /// <param name="roomId">The id of the room.</param>
    /// <returns>The messages as part of the group.</returns>
    Task<IEnumerable<ChatMessage>> GetMessages(Guid roomId);

    /// <summary>
    /// Cleans up attachment files in the given attachment folder when room is removed.
    /// </summary>
    /// <returns>The task to await.</returns>
    Task CleanupAttachmentFiles(string attachmentsFolder, CancellationToken cancellationToken);
}
