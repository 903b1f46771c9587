using Dratavo.Mellerex.ChatService.Entities.Contracts;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Implementation.Interfaces;

public interface IChatRoomService
{
    Task<Guid?> CreateRoom(CreateRoomRequest request, Guid callerId);
    Task<ChatRoomContract?> GetRoom(JoinGroupChatRequest request, Guid callerId);
    Task SendUserJoinedChat(Guid roomId, Guid userId);
    Task<Guid?> AddUsers(InviteUsersMessageRequest request, Guid callerId);
    Task<bool> SendMessage(ChatMessage message, Guid callerId);
    Task AddAttachment(Guid roomId, Guid userId, string fileName, long fileSize, string fileHash);
    Task<IEnumerable<ChatRoomHistory>> GetUserRoomHistory(Guid callerId);
    Task<IEnumerable<ChatMessage>> GetRoomMessages(RoomMessagesHistoryRequest request, Guid callerId);
    Task<bool> CloseRoom(Guid roomId, Guid callerId);
    Task<bool> SendTypingNotification(ChatTypingNotification notification, Guid callerId);
}
