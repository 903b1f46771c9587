/*
 * Declares the asynchronous contract for room profile records: listing all of them or those for
 * one profile id, inserting, and updating or deleting either one record or a batch.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions
{
    public interface IRoomProfileDataProvider
    {
        Task<IEnumerable<RoomProfileData>> GetAllAsync(CancellationToken cancellationToken);
        Task<int> InsertAsync(RoomProfileData value, CancellationToken cancellationToken);
        /// <summary>
        /// ignoreColumns is a RoomProfileDataColumns flag set combined with bitwise OR; for example
        /// Name | ExpirationTime is 2 | 8 = 10, None is 0 and All is -1.
        /// </summary>
        Task<int> UpdateAsync(RoomProfileData value, RoomProfileDataColumns ignoreColumns, CancellationToken cancellationToken);
        Task<int> UpdateAsync(IEnumerable<RoomProfileData> entities, CancellationToken cancellationToken);
        Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken);
        Task<int> DeleteAsync(IEnumerable<RoomProfileDataPk> entities, CancellationToken cancellationToken);
        Task<IEnumerable<RoomProfileData>> GetByProfileIdAsync(Guid profileId, CancellationToken cancellationToken);
    }
}
