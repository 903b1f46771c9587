using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;

public interface ICallParticipantDataProvider
{
    /// <summary>
    /// Returns the extended rows, with Server and ParticipantId.
    /// </summary>
    Task<IEnumerable<CallParticipantDataExt>> GetCallParticipantsAsync(Guid callId, CancellationToken cancellationToken);
    /// <summary>
    /// Removes several participants of one call in a single request.
    /// </summary>
    Task<int> DeleteAsync(Guid callId, IEnumerable<Guid> userIds, CancellationToken cancellationToken);
    Task<int> UpdateAsync(
        CallParticipantData value,
        CallParticipantDataColumns ignoreColumns,
        CancellationToken cancellationToken);
    Task<int> InsertAsync(CallParticipantData value, CancellationToken cancellationToken);
}
