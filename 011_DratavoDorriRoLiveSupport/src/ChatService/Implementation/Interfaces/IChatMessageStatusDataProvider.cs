/*
 * Declares reads of message statuses for one participant in one room, plus batch acknowledgement
 * of messages.
 */
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;

public interface IChatMessageStatusDataProvider
{
    Task<IEnumerable<ChatMessageStatusData>> GetByRoomAndParticipantIdAsync(Guid participantId, Guid roomId, CancellationToken cancellationToken);
    /// <summary>
    /// Takes many status updates in one call but returns a single ChatMessageWithStatusData.
    /// </summary>
    Task<ChatMessageWithStatusData> BatchAckMessages(IEnumerable<MessageAckDto> statusUpdates, CancellationToken cancellationToken);
}
