using Dratavo.Mellerex.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Implementation.Interfaces;

public interface IChatArchiveDataProvider
{
    Task<RoomArchiveDataExtended> GetRoomExtendedAsync(Guid externalUserId, Guid roomId, CancellationToken cancellationToken);
    Task GetMessagesAsync(Func<ChatMessageDataWithAttachment, Task> action, Guid roomId, CancellationToken cancellationToken);

    Task<(ChatArchiveRoom?, IEnumerable<ChatMessageDataWithAttachment>?)> GetRoomAndMessagesAsync(Guid userId, Guid roomId, bool getRoomDetails,
        bool getChatMessages, CancellationToken cancellationToken);

    Task<IEnumerable<ChatArchiveRoom>> GetAllAsync(Guid userId, int? skip, int? take, CancellationToken cancellationToken);
    Task<(IList<RoomParticipantArchiveData>, ChatMessageDataWithAttachment?)> GetRoomParticipantsAndLastMessageAsync(Guid roomId, CancellationToken cancellationToken);
}
