/*
 * Declares a single operation that applies one acknowledgement status to a set of message ids for
 * a user and returns a ChatMessageWithStatusData.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

public interface IMessageAckBatchingExecutor
{
    Task<ChatMessageWithStatusData> AckMessages(Guid userId, IEnumerable<Guid> messageIds, MessageAckStatus status);
}
