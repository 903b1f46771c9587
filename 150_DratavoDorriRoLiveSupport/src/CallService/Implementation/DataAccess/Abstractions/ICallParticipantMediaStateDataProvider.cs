/*
 * Declares storage for participant media states: one read returns every state stored for a call,
 * and one upsert writes a single state record.
 */
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;

public interface ICallParticipantMediaStateDataProvider
{
    Task<IEnumerable<CallParticipantMediaStateData>> GetMediaStates(Guid callId, CancellationToken cancellationToken = default);
    Task UpsertAsync(CallParticipantMediaStateData data, CancellationToken cancellationToken = default);
}
