using Dratavo.Mellerex.DataAccess.Ado;

// ReSharper disable once CheckNamespace

namespace Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;

public interface ICallProfileDataProvider
{
    Task<int> UpdateAsync(CallProfileData value, CallProfileDataColumns ignoreColumns, CancellationToken cancellationToken);

    Task<int> InsertAsync(CallProfileData value, CancellationToken cancellationToken);

    Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken);

    Task<IEnumerable<CallProfileData>> GetAllAsync(CancellationToken cancellationToken);

    Task<IEnumerable<CallProfileData>> GetByIdAsync(Guid id, CancellationToken cancellationToken);

    /// <summary>
    /// Replaces (UPSERT) entities to the database.
    /// </summary>
    /// <param name="entities">Entities to save</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/> object</param>
    /// <returns>Count of affected rows</returns>
    Task<int> UpdateAsync(IEnumerable<CallProfileData> entities, CancellationToken cancellationToken);
}
