/*
 * Declares the asynchronous storage contract for call records, which are found by call id, room id
 * or connection id, and can have their status set by room or be moved to an archive. Even the
 * lookup by a single id returns a sequence, so callers must handle an empty result. Every method
 * takes an optional cancellation token.
 */
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;

public interface ICallDataProvider
{
    Task<int> SetStatusByRoomIdAsync(Guid roomId, int status, CancellationToken cancellationToken = default);
    Task<IEnumerable<CallData>> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken = default);
    Task<IEnumerable<CallData>> GetCallsByConnectionId(Guid connectionId, CancellationToken cancellationToken = default);
    Task<bool> UpdateAsync(CallData value, CancellationToken cancellationToken = default);
    Task<int> InsertAsync(CallData value, CancellationToken cancellationToken = default);
    Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IEnumerable<CallData>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<CallData>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task MoveToArchiveAsync(Guid id, CancellationToken cancellationToken = default);
}
