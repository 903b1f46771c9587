/*
 * Declares the asynchronous data contract the room service uses for rooms: lookups by id,
 * participant, room id or search text, insertion, activity updates, owner and support-channel
 * updates, and deletions. Every member except SearchUserRooms accepts a CancellationToken, and
 * several default it. Participants and room profiles have their own provider interfaces.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions
{
    public interface IRoomDataProvider
    {
        /// <summary>
        /// The result is nullable, so callers must handle a null value.
        /// </summary>
        Task<DateTime?> GetNextInactiveAsync(int timeout, CancellationToken cancellationToken);
        Task<IEnumerable<RoomData>> GetAllInactiveAsync(int timeout, CancellationToken cancellationToken);
        /// <summary>
        /// Returns a sequence even for a single id, so callers must handle an empty or
        /// multi-element result.
        /// </summary>
        Task<IEnumerable<RoomData>> GetByIdAsync(Guid id, CancellationToken cancellationToken);
        Task<IEnumerable<RoomDataExt>> GetByParticipantId(Guid participantId, CancellationToken cancellationToken);
        Task<RoomData> InsertAsync(RoomData value, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes an explicit activity time and returns an int, unlike UpdateRoomsActivity, which
        /// takes only ids and returns no value.
        /// </summary>
        Task<int> UpdateRoomActivity(Guid roomId, DateTime activityTime, CancellationToken cancellationToken = default);
        Task UpdateRoomsActivity(IEnumerable<Guid> roomIds, CancellationToken cancellationToken);
        Task<int> DeleteWithRowCountAsync(Guid id, bool moveToArchive, CancellationToken cancellationToken = default);
        Task<int> DeleteInactiveRoomAsync(Guid id, int timeout, CancellationToken cancellationToken = default);
        Task<IDictionary<Guid, IList<Guid>>> DeleteAllRoomsAsync(bool deleteAdhoc, bool deleteSupport, CancellationToken cancellationToken = default);
        Task<IEnumerable<RoomData>> GetRoomByRoomId(Guid roomId, CancellationToken cancellationToken = default);
        /// <summary>
        /// take defaults to 10 when omitted.
        /// </summary>
        Task<IEnumerable<Guid>> SearchUserRooms(Guid userId, string searchText, int roomType, int take = 10);
        /// <summary>
        /// The result is one of three ParticipantRemovalCheckStatus values: None, OwnerRemoval or
        /// LackOfParticipants.
        /// </summary>
        Task<ParticipantRemovalCheckStatus> OnRemovingParticipants(Guid roomId, IList<Guid> participantsToRemove, CancellationToken cancellationToken = default);
        Task<bool> UpdateRoomOwner(Guid roomId, Guid userId, CancellationToken cancellationToken = default);
        Task<List<Guid>> UpdateSupportChannel(int supportChannel, CancellationToken cancellationToken = default);
    }
}
