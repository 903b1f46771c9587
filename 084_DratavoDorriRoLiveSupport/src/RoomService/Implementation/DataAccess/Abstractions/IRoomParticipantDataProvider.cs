/*
 * Declares the asynchronous contract for reading, adding and removing room participants: extended
 * participant details or bare participant ids per room, plus batch insert and delete.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions
{
    public interface IRoomParticipantDataProvider
    {
        Task<IEnumerable<RoomParticipantDataExt>> GetParticipantsExtAsync(Guid roomId, CancellationToken cancellationToken = default);
        Task<List<Guid>> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Both batch methods return an int, and deletion identifies rows by RoomParticipantDataPk
        /// values rather than full entities.
        /// </summary>
        Task<int> InsertAsync(IEnumerable<RoomParticipantData> entities, CancellationToken cancellationToken = default);
        Task<int> DeleteAsync(IEnumerable<RoomParticipantDataPk> entities, CancellationToken cancellationToken = default);
    }
}
