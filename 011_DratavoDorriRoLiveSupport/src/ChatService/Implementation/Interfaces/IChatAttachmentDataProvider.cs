using Dratavo.Mellerex.DataAccess.Ado;

namespace Dratavo.Mellerex.ChatService.Implementation.Interfaces;

public interface IChatAttachmentDataProvider
{
    Task InsertAsync(ChatAttachmentData data, CancellationToken cancellationToken);
    Task<IEnumerable<ChatAttachmentData>> GetAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken);
}
