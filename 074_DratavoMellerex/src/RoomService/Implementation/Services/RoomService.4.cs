/*
 * Finishes removing participants from a room. It deletes their rows, traces each removal, marks
 * activity and drops the cached member list. It then publishes a pub/sub removal event and sends
 * ROOM_PARTICIPANT_REMOVED to both the remaining and the removed users. OnRoomParticipantsRemoved
 * and the RemoveParticipantsAsync overloads call it once they know the room itself stays, or
 * before the room is deleted.
 */
namespace Dratavo.Mellerex.RoomService.Implementation.Services;

using System;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.RoomService.Implementation.Tracing;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Room;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using RoomParticipantsRemovedEvent = Dratavo.Mellerex.Share.PubSub.Contract.Events.RoomParticipantsRemovedEvent;

public partial class RoomService
{
    /// <summary>
    ///     Handles the local sync and notifications of removed participants
    /// </summary>
    private async Task HandleRoomParticipantsRemovedAsync(RoomData room, IList<Guid> participants, Guid? requesterId = null)
    {
        var participantInDb = await _roomParticipantDataProvider.DeleteAsync(
            participants.Select(participant => new RoomParticipantDataPk {RoomId = room.Id, ParticipantId = participant}));
        // No deleted rows means none of the ids were members, so nothing is traced, invalidated or
        // announced.
        if (participantInDb == 0)
        {
            return;
        }

        foreach (var participant in participants)
        {
            RoomEvents.ParticipantRemovedEvent(room.Id, participant);
        }

        // Deferred activity mark; it is written later by UpdateRoomsActivity.
        await UpdateActivityTime(room.Id);

        // Dropped before the read below, so the member list is reloaded from the database without
        // the removed users.
        _memoryCache.Remove(RoomParticipantsKeyPrefix + room.Id);

        var roomParticipantsRemovedEvent = new RoomParticipantsRemovedEvent {RoomId = room.Id, Participants = participants};

        // Pub/sub event for other service instances, the kind NotifyParticipantsRemoved handles by
        // dropping their cached member list.
        await _messagingService.PublishAsync(roomParticipantsRemovedEvent);

        // Event dispatching to peers (closing connections) will be affected upon the client side handling the event correctly since
        // after the event the client is also disconnected (located at signalR client event handling)

        var remainingParticipants = await GetParticipantIdsFromCacheAsync(room.Id);
        var roomSetModel = room.ToContract(remainingParticipants);
        var roomParticipantRemovedEvent = new RoomParticipantRemovedEvent
        {
            RoomId = room.Id,
            Participants = participants,
        };

        // With a requester, the event is sent as coming from that user's endpoint; otherwise it is
        // sent from the server endpoint.
        var sender = requesterId != null ? new MessageEndPoint(requesterId) : _connectionManager.ServerEndpoint;
        // Removed users are added to the recipients because the reloaded list no longer contains
        // them.
        await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_PARTICIPANT_REMOVED", remainingParticipants.Concat(participants),sender, roomParticipantRemovedEvent);
    }
}
