using Dratavo.Mellerex.DataAccess.Ado;

namespace Dratavo.Mellerex.ChatService.Implementation.Interfaces;

public interface IChatMessageStatusDataProvider
{
    Task<IEnumerable<ChatMessageStatusData>> GetByRoomAndParticipantIdAsync(Guid participantId, Guid roomId, CancellationToken cancellationToken);
    Task<ChatMessageWithStatusData> BatchAckMessages(IEnumerable<MessageAckDto> statusUpdates, CancellationToken cancellationToken);
}
