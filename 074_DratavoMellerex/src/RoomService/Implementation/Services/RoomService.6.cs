/*
 * Asks the room data provider how removing the given participants affects the room and turns the
 * status into whether the whole room must be deleted. In the lack-of-participants case it can
 * first run the normal participant-removal path, so members are told before the room goes.
 */
namespace Dratavo.Mellerex.RoomService.Implementation.Services;

using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;

public partial class RoomService
{
    /// <summary>
    ///     Handles participants removal with respect to necessity to remove a room with remaining futile participants (or
    ///     owner)
    /// </summary>
    /// <returns>returns true if room has to be removed</returns>
    private async Task<bool> OnRoomParticipantsRemoved(RoomData room, IList<Guid> participantsToRemove, bool cleanParticipantsOnLackOfParticipants = false,
        Guid? requesterId = null)
    {
        try
        {
            var processRoomRemoval = await _roomDataProvider.OnRemovingParticipants(room.Id, participantsToRemove);
            // The participant clean-up runs here only for LackOfParticipants with the flag set.
            // For other statuses the caller decides what to remove.
            if (processRoomRemoval == ParticipantRemovalCheckStatus.LackOfParticipants && cleanParticipantsOnLackOfParticipants)
            {
                await HandleRoomParticipantsRemovedAsync(room, participantsToRemove, requesterId);
            }

            // Any status other than NoActionRequired, LackOfParticipants included, means the room
            // is to be deleted.
            var roomRemovalRequired = processRoomRemoval != ParticipantRemovalCheckStatus.NoActionRequired;
            return roomRemovalRequired;
        }
        catch (Exception ex)
        {
            // Logged, then rethrown so the caller still sees the failure.
            _logger.LogError(ex, "Error on room shall be removed");
            throw;
        }
    }
}
