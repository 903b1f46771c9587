/*
 * Declares storage for call profile rows, which CallProfileRepository maps to and from
 * CallProfile. Unlike the other providers here, every cancellation token is required. The batch
 * UpdateAsync overload is the one the repository uses, even for a single profile.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;

public interface ICallProfileDataProvider
{
    Task<int> UpdateAsync(
        CallProfileData value,
        CallProfileDataColumns ignoreColumns,
        CancellationToken cancellationToken);

    Task<int> InsertAsync(CallProfileData value, CancellationToken cancellationToken);
    Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken);
    Task<IEnumerable<CallProfileData>> GetAllAsync(CancellationToken cancellationToken);
    Task<IEnumerable<CallProfileData>> GetByIdAsync(Guid id, CancellationToken cancellationToken);

    Task<int> UpdateAsync(IEnumerable<CallProfileData> entities, CancellationToken cancellationToken);
}
