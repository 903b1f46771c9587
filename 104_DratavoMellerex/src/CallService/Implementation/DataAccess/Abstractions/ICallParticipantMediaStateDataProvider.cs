/*
 * Declares storage for per-connection media state within a call: reading every state of one call
 * and upserting a single state row.
 */
using Dratavo.Mellerex.DataAccess.Ado;

// ReSharper disable once CheckNamespace

namespace Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;

public interface ICallParticipantMediaStateDataProvider
{
    Task<IEnumerable<CallParticipantMediaStateData>> GetMediaStates(Guid callId,
        CancellationToken cancellationToken);

    Task UpsertAsync(CallParticipantMediaStateData data, CancellationToken cancellationToken);
}
