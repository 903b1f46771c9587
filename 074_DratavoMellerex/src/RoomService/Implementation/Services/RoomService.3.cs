/*
 * Announces newly added participants. When asked, it publishes a pub/sub event for other service
 * instances, and it always sends a ROOM_PARTICIPANT_ADDED client event to the room's members. Both
 * sends run concurrently.
 */
namespace Dratavo.Mellerex.RoomService.Implementation.Services;

using System;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using RoomParticipantPubSub = Dratavo.Mellerex.Share.PubSub.Contract.Events.RoomParticipant;
using RoomParticipant = Dratavo.Mellerex.RoomService.Common.Contracts.RoomParticipant;
using RoomParticipantAddedEvent = Dratavo.Mellerex.Share.Model.UniversalMessages.Room.RoomParticipantAddedEvent;
using RoomParticipantAddedPubSubEvent = Dratavo.Mellerex.Share.PubSub.Contract.Events.RoomParticipantAddedEvent;

public partial class RoomService
{
    /// <summary>
    ///     Creates and Publishes an event to the local and peer services
    /// </summary>
    private async Task CreateAndSendRoomParticipantsJoinEventAsync(Room room, IEnumerable<RoomParticipant> addedParticipants,
        bool notifyServices, bool isTransfer = false)
    {
        var tasks = new List<Task>();
        // When false, only clients are told. AddParticipantWithTimeout passes false for its second
        // send after the join is confirmed, so the pub/sub event goes out only once.
        if (notifyServices)
        {
            var roomParticipantAddedEvent = new RoomParticipantAddedPubSubEvent
            {
                RoomId = room.Id,
                Participants = addedParticipants.Select(x => new RoomParticipantPubSub
                {
                    UserId = x.UserId
                })
            };
            // The pub/sub event carries only the added users, wrapped in the pub/sub participant
            // type.
            tasks.Add(_messagingService.PublishAsync(roomParticipantAddedEvent));
        }

        // The client event carries the added user ids and the transfer flag for clients to act on.
        var roomParticipantJoinedEvent = new RoomParticipantAddedEvent
        {
            RoomId = room.Id,
            Participants = addedParticipants.Select(x => x.UserId),
            IsTransfer = isTransfer
        };
        // Recipients are room.Participants, which callers build from the full member list
        // including the new ones, so added users receive the event too.
        tasks.Add(_connectionManager.SendEventToPeersAsyncByUserId("ROOM_PARTICIPANT_ADDED", room.Participants.Select(p => p.UserId), roomParticipantJoinedEvent));

        // Waits for every send; if one fails, the exception surfaces here after the others have
        // run.
        await Task.WhenAll(tasks);
    }
}
