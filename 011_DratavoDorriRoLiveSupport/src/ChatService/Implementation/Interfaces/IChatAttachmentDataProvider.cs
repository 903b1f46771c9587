/*
 * Declares storage operations for chat attachments: insert, fetch by a set of ids, collect every
 * stored hash into a set, and check a download request.
 */
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;

public interface IChatAttachmentDataProvider
{
    Task InsertAsync(ChatAttachmentData data, CancellationToken cancellationToken);
    Task<IEnumerable<ChatAttachmentData>> GetAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken);
    Task<HashSet<string>> GetAllHashAsync(CancellationToken cancellationToken);
    /// <summary>
    /// The tuple pairs an optional attachment with an int error code, so callers read the code as
    /// well as checking the attachment for null.
    /// </summary>
    Task<(ChatAttachmentDataExt? Attachment, int ErrorCode)> ValidateDownloadRequest(Guid messageId, Guid userId, CancellationToken cancellationToken);
}
