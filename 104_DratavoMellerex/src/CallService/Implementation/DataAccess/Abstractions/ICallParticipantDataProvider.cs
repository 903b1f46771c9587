/*
 * Declares storage for call participants: reading a call's participants as CallParticipantDataExt
 * rows, which add a server name and participant id, deleting several users of one call in a single
 * call, and inserting or updating one row.
 */
using Dratavo.Mellerex.CallService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.DataAccess.Ado;

// ReSharper disable once CheckNamespace

namespace Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;

public interface ICallParticipantDataProvider
{
    Task<IEnumerable<CallParticipantDataExt>> GetCallParticipantsAsync(Guid callId,
        CancellationToken cancellationToken);

    Task<int> DeleteAsync(Guid callId, IEnumerable<Guid> userIds, CancellationToken cancellationToken);

    Task<int> UpdateAsync(CallParticipantData value, CallParticipantDataColumns ignoreColumns,
        CancellationToken cancellationToken);

    Task<int> InsertAsync(CallParticipantData value, CancellationToken cancellationToken);
}
