/*
 * Declares the async contract for a room's participant rows: reading them in extended form or as a
 * bare list of Guids, and batch inserts and deletes that return an int.
 */
namespace Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;

public interface IRoomParticipantDataProvider
{
    Task<IEnumerable<RoomParticipantDataExt>> GetParticipantsExtAsync(Guid roomId, CancellationToken cancellationToken);

    Task<List<Guid>> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken);

    Task<int> InsertAsync(IEnumerable<RoomParticipantData> entities, CancellationToken cancellationToken);

    /// <summary>
    /// Deletes take only RoomParticipantDataPk keys, not full RoomParticipantData rows.
    /// </summary>
    Task<int> DeleteAsync(IEnumerable<RoomParticipantDataPk> entities, CancellationToken cancellationToken);
}
