/*
 * Inserts participant rows for a room. If any row was written, it traces each addition and appends
 * the new ids to the cached member list, then returns the full list so callers can build the room
 * contract for notifications.
 */
namespace Dratavo.Mellerex.RoomService.Implementation.Services;

using System;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.RoomService.Implementation.Tracing;
using Dratavo.Mellerex.Share.Interfaces;
using RoomParticipant = Dratavo.Mellerex.RoomService.Common.Contracts.RoomParticipant;

public partial class RoomService
{
    /// <summary>
    ///     Inserts participants to a room comprehensively by triggering the required operations
    /// </summary>
    private async Task<(bool shouldProceed, IEnumerable<Guid> participants)> InsertParticipants(Guid roomId, IList<RoomParticipant> addedParticipants)
    {
        var participants = addedParticipants.Select(p => new RoomParticipantData
        {
            RoomId = roomId,
            ParticipantId = p.UserId
        });
        var numberOfLinesUpdated = await _roomParticipantDataProvider.InsertAsync(participants);
        // Zero or fewer rows means nothing was inserted. The returned list is then null, and
        // callers stop on shouldProceed being false.
        var shouldSkip = numberOfLinesUpdated <= 0;
        if (shouldSkip)
        {
            return (false, default);
        }

        foreach (var participant in addedParticipants)
        {
            RoomEvents.ParticipantAddedEvent(roomId, participant.UserId);
        }

        // The cached list is loaded from the database on a miss, then copied by ToList, so
        // appending changes only the copy until Set stores it.
        var allParticipants = (await GetParticipantIdsFromCacheAsync(roomId)).ToList();
        allParticipants.AddRange(addedParticipants.Select(p => p.UserId));

        // Update the cache of room participants async
        await _memoryCache.Set(RoomParticipantsKeyPrefix + roomId, allParticipants, _cacheExpiration);
        return (true, allParticipants);
    }
}
