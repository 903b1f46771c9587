/*
 * Declares storage for the participants of a call, where writes take the base participant row and
 * reads return an extended row. Removal is by call id together with a set of user ids.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;

public interface ICallParticipantDataProvider
{
    /// <summary>
    /// The CallParticipantDataExt results add Server and ParticipantId on top of the stored
    /// participant columns.
    /// </summary>
    Task<IEnumerable<CallParticipantDataExt>> GetCallParticipantsAsync(Guid callId, CancellationToken cancellationToken = default);
    Task<int> DeleteAsync(Guid callId, IEnumerable<Guid> userIds, CancellationToken cancellationToken = default);
    Task<int> UpdateAsync(
        CallParticipantData value,
        CallParticipantDataColumns ignoreColumns,
        CancellationToken cancellationToken = default);
    Task<int> InsertAsync(CallParticipantData value, CancellationToken cancellationToken = default);
}
