using Dratavo.Mellerex.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Implementation.Interfaces;

public interface IChatArchiveService
{
    Task<IEnumerable<ChatArchiveRoom>> GetAllRooms(Guid userId, int? skip, int? take);
    Task<ChatArchiveGetResponse> GetRoom(Guid userId, Guid roomId, bool getRoomDetails, bool getChatMessages);
    Task<RoomArchiveDataExtended> GetRoomDataExtended(Guid externalUserId, Guid roomId);
    Task StreamSessionArchive(RoomArchiveDataExtended roomData, string transcriptFileName, Stream responseStream);
}
