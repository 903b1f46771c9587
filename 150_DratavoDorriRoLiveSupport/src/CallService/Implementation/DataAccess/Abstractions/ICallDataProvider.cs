using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;

/// <summary>
/// Row-level access to calls; lookups by room, connection or id return sequences, so several rows,
/// or none, may match.
/// </summary>
public interface ICallDataProvider
{
    Task<int> SetStatusByRoomIdAsync(Guid roomId, int status, CancellationToken cancellationToken);
    Task<IEnumerable<CallData>> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken);
    Task<IEnumerable<CallData>> GetCallsByConnectionId(Guid connectionId, CancellationToken cancellationToken);
    Task<bool> UpdateAsync(CallData value, CancellationToken cancellationToken);
    Task<int> InsertAsync(CallData value, CancellationToken cancellationToken);
    Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken);
    Task<IEnumerable<CallData>> GetAllAsync(CancellationToken cancellationToken);
    Task<IEnumerable<CallData>> GetByIdAsync(Guid id, CancellationToken cancellationToken);
    Task MoveToArchiveAsync(Guid id, CancellationToken cancellationToken);
}
