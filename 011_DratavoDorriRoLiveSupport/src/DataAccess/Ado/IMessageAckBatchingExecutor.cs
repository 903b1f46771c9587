using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.DataAccess.Ado;

public interface IMessageAckBatchingExecutor
{
    Task<ChatMessageWithStatusData> AckMessages(Guid userId, IEnumerable<Guid> messageIds, MessageAckStatus status);
}
