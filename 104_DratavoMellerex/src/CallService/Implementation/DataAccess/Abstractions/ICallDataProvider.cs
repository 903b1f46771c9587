/*
 * Declares the storage contract for call records: lookups by room, connection, id or all rows,
 * insert, update and delete, a status change applied by room id, and moving a call to the archive.
 */
using Dratavo.Mellerex.DataAccess.Ado;

// ReSharper disable once CheckNamespace

namespace Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;

public interface ICallDataProvider
{
    Task<IEnumerable<CallData>> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken);

    Task<int> SetStatusByRoomIdAsync(Guid roomId, int status, CancellationToken cancellationToken);

    Task<IEnumerable<CallData>> GetCallsByConnectionId(Guid connectionId,
        CancellationToken cancellationToken);

    /// <summary>
    /// ignoreColumns is a CallDataColumns flag set, so columns combine bitwise, for example Status
    /// | EndTime is 16 | 8 = 24, and All is -1, which has every bit set.
    /// </summary>
    Task<int> UpdateAsync(CallData value, CallDataColumns ignoreColumns, CancellationToken cancellationToken);

    Task<int> InsertAsync(CallData value, CancellationToken cancellationToken);

    Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken);

    Task<IEnumerable<CallData>> GetAllAsync(CancellationToken cancellationToken);

    Task<IEnumerable<CallData>> GetByIdAsync(Guid id, CancellationToken cancellationToken);

    Task MoveToArchiveAsync(Guid id, CancellationToken cancellationToken);
}
