/*
 * Declares the operations behind live chat rooms: creating a room, fetching a room to join,
 * inviting users, and sending messages, typing notices and in-line events. It also covers
 * attachments, room and message history, and closing a room. Most calls take the caller's id.
 */
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;

public interface IChatRoomService
{
    /// <summary>
    /// The nullable Guid result allows creation to yield no room id.
    /// </summary>
    Task<Guid?> CreateRoom(CreateRoomRequest request, Guid callerId);
    Task<ChatRoomContract?> GetRoom(JoinGroupChatRequest request, Guid callerId);
    Task SendUserJoinedChat(Guid roomId, Guid userId);
    /// <summary>
    /// This returns a nullable Guid instead of a bool, unlike SendMessage and CloseRoom.
    /// </summary>
    Task<Guid?> AddUsers(InviteUsersMessageRequest request, Guid callerId);
    Task<bool> SendMessage(TextChatMessage message, Guid callerId);
    /// <summary>
    /// Here callerId is nullable, so an event can be sent with no caller attached.
    /// </summary>
    Task SendInLineSessionEvent(Guid roomId, Guid? callerId, RoomEventPayload payload);
    Task AddAttachment(Guid roomId, Guid userId, string fileName, long fileSize, string fileHash);
    Task<IEnumerable<ChatRoomHistory>> GetUserRoomHistory(Guid callerId);
    Task<IEnumerable<ChatMessage>> GetRoomMessages(RoomMessagesHistoryRequest request, Guid callerId);
    Task<bool> CloseRoom(Guid roomId, Guid callerId);
    /// <summary>
    /// A bool result, as with SendMessage and CloseRoom, reports the outcome to the caller.
    /// </summary>
    Task<bool> SendTypingNotification(ChatTypingNotification notification, Guid callerId);
}
