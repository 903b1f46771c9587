/*
 * Declares the asynchronous data-access contract for rooms. It covers lookups by id, by
 * participant and by sender/receiver pair, plus inserts, activity updates, deletes, owner changes
 * and a participant-removal check. Every member except SearchUserRooms takes a CancellationToken,
 * and the inactive-room members also take an integer timeout.
 */
namespace Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;

public interface IRoomDataProvider
{
    /// <summary>
    /// Returns a nullable DateTime, so implementations can return null instead of a time.
    /// </summary>
    Task<DateTime?> GetNextInactiveAsync(int timeout, CancellationToken cancellationToken);

    Task<IEnumerable<RoomData>> GetAllInactiveAsync(int timeout, CancellationToken cancellationToken);

    /// <summary>
    /// Returns a sequence rather than a single RoomData, so callers must handle zero or several
    /// rows for one id.
    /// </summary>
    Task<IEnumerable<RoomData>> GetByIdAsync(Guid id, CancellationToken cancellationToken);

    Task<IEnumerable<RoomDataExt>> GetByParticipantId(Guid participantId, CancellationToken cancellationToken);

    Task<RoomData> GetP2PRoomAsync(Guid sender, Guid receiver, CancellationToken cancellationToken);

    Task<RoomData> InsertAsync(RoomData value, CancellationToken cancellationToken);

    Task<int> UpdateRoomActivity(Guid roomId, DateTime activityTime, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike UpdateRoomActivity, takes no activity time and returns no count.
    /// </summary>
    Task UpdateRoomsActivity(IEnumerable<Guid> roomIds, CancellationToken cancellationToken);

    Task<int> DeleteWithRowCountAsync(Guid id, bool moveToArchive, CancellationToken cancellationToken);

    Task<int> DeleteInactiveRoomAsync(Guid id, int timeout, CancellationToken cancellationToken);

    /// <summary>
    /// The result maps each Guid key to a list of Guids.
    /// </summary>
    Task<IDictionary<Guid, IList<Guid>>> DeleteAllRoomsAsync(bool deleteAdhoc, bool deleteSupport, CancellationToken cancellationToken);

    Task<IEnumerable<RoomData>> GetRoomByRoomId(Guid roomId, CancellationToken cancellationToken);

    /// <summary>
    /// Takes no CancellationToken; take defaults to 10 when omitted.
    /// </summary>
    Task<IEnumerable<Guid>> SearchUserRooms(Guid userId, string searchText, int roomType, int take = 10);

    /// <summary>
    /// The result is one of None, OwnerRemoval or LackOfParticipants.
    /// </summary>
    Task<ParticipantRemovalCheckStatus> OnRemovingParticipants(Guid roomId, IList<Guid> participantsToRemove, CancellationToken cancellationToken);

    Task<bool> UpdateRoomOwner(Guid roomId, Guid userId, CancellationToken cancellationToken);

    Task<List<Guid>> UpdateSupportChannel(int supportChannel, CancellationToken cancellationToken);
}
