/*
 * Declares the service-level archive operations: listing and fetching a user's archived rooms,
 * reading extended room data, writing a session archive to a stream, and adding an event chat
 * message.
 */
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;

public interface IChatArchiveService
{
    Task<IEnumerable<ChatArchiveRoom>> GetAllRooms(Guid userId, int? skip, int? take);
    /// <summary>
    /// Both flags default to true, so a call with only the two ids asks for the room details and
    /// the chat messages.
    /// </summary>
    Task<ChatArchiveGetResponse?> GetRoom(Guid userId, Guid roomId, bool getRoomDetails = true, bool getChatMessages = true);
    Task<RoomArchiveDataExtended?> GetRoomDataExtended(Guid externalUserId, Guid roomId);
    /// <summary>
    /// Output goes into the caller's responseStream, and the two flags choose whether the chat log
    /// and the attachments are included.
    /// </summary>
    Task StreamSessionArchive(RoomArchiveDataExtended roomData, string transcriptFileName, bool getChatLog, bool getAttachments, Stream responseStream);
    Task AddEventChatMessage(EventChatMessage message);
}
