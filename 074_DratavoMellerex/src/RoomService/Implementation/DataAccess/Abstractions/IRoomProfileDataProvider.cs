/*
 * Declares the async contract for room profile rows: reading them all or by profile id, inserting
 * one row, and updating or deleting either one row or a batch, each write returning an int.
 */
namespace Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.Mellerex.DataAccess.Ado;

public interface IRoomProfileDataProvider
{
    Task<IEnumerable<RoomProfileData>> GetAllAsync(CancellationToken cancellationToken);

    Task<int> InsertAsync(RoomProfileData value, CancellationToken cancellationToken);

    /// <summary>
    /// Only this single-row overload takes a RoomProfileDataColumns value passed as ignoreColumns;
    /// the batch overload below takes none.
    /// </summary>
    Task<int> UpdateAsync(RoomProfileData value, RoomProfileDataColumns ignoreColumns, CancellationToken cancellationToken);

    Task<int> UpdateAsync(IEnumerable<RoomProfileData> entities, CancellationToken cancellationToken);

    Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken);

    /// <summary>
    /// The batch delete identifies rows by RoomProfileDataPk keys, while the single delete takes a
    /// bare Guid.
    /// </summary>
    Task<int> DeleteAsync(IEnumerable<RoomProfileDataPk> entities, CancellationToken cancellationToken);

    Task<IEnumerable<RoomProfileData>> GetByProfileIdAsync(Guid profileId, CancellationToken cancellationToken);
}
