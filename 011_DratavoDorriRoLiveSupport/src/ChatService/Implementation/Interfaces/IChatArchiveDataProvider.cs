/*
 * Declares the read and write operations on archived chat rooms and their messages. They cover the
 * extended room data, a room's messages and attachments, paged room lists, the participants with
 * the last message, and inserting a message. Room lookups take both a user id and a room id, and
 * every call takes a cancellation token.
 */
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;

public interface IChatArchiveDataProvider
{
    /// <summary>
    /// Returns null when no extended room data is produced for this user and room pair.
    /// </summary>
    Task<RoomArchiveDataExtended?> GetRoomExtendedAsync(Guid externalUserId, Guid roomId, CancellationToken cancellationToken);
    /// <summary>
    /// Instead of returning a collection, this hands messages to the caller's asynchronous
    /// callback, one message per invocation.
    /// </summary>
    Task GetMessagesAsync(Func<ChatMessageDataWithAttachment, Task> action, Guid roomId, CancellationToken cancellationToken);
    Task<IEnumerable<ChatMessageDataWithAttachment>> GetAttachmentsAsync(Guid roomId, CancellationToken cancellationToken);

    /// <summary>
    /// The two flags select which parts to fetch, and either tuple element may come back null, so
    /// callers check each one separately.
    /// </summary>
    Task<(ChatArchiveRoom? RoomDetails, IEnumerable<ChatMessageDataWithAttachment>? ChatMessages)> GetRoomAndMessagesAsync(Guid userId, Guid roomId, bool getRoomDetails,
        bool getChatMessages, CancellationToken cancellationToken);

    /// <summary>
    /// Both skip and take are nullable, so a caller can request a page or leave either bound unset.
    /// </summary>
    Task<IEnumerable<ChatArchiveRoom>> GetAllAsync(Guid userId, int? skip, int? take, CancellationToken cancellationToken);
    Task<(IList<RoomParticipantArchiveData> Participants, ChatMessageDataWithAttachment? Message)> GetRoomParticipantsAndLastMessageAsync(Guid roomId, CancellationToken cancellationToken);
    Task<int> InsertAsync(ChatMessageData value, CancellationToken cancellationToken);
}
