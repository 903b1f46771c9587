/*
 * Declares the asynchronous data operations on chat profile records: insert, update and delete of
 * one record or of a batch, and reads of every record or those matching an id. Each insert, update
 * and delete returns an int, and every method takes a cancellation token.
 */
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Abstractions;

public interface IChatProfileDataProvider
{
    /// <summary>
    /// The ignoreColumns argument names profile columns separately from the value, so a caller can
    /// pick which columns this update passes over.
    /// </summary>
    Task<int> UpdateAsync(ChatProfileData value, ChatProfileDataColumns ignoreColumns, CancellationToken cancellationToken);
    Task<int> InsertAsync(ChatProfileData value, CancellationToken cancellationToken);
    Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken);
    Task<IEnumerable<ChatProfileData>> GetAllAsync(CancellationToken cancellationToken);
    /// <summary>
    /// The result is a sequence rather than a single record, so callers must handle an empty result
    /// or more than one match.
    /// </summary>
    Task<IEnumerable<ChatProfileData>> GetByIdAsync(Guid id, CancellationToken cancellationToken);
    /// <summary>
    /// This batch delete is keyed by ChatProfileDataPk objects rather than by bare Guids, unlike
    /// the single-record overload.
    /// </summary>
    Task<int> DeleteAsync(IEnumerable<ChatProfileDataPk> entities, CancellationToken cancellationToken);
    Task<int> UpdateAsync(IEnumerable<ChatProfileData> entities, CancellationToken cancellationToken);
}
