/*
 * Declares the room service contract, which covers creating, reading, changing and removing rooms
 * and their participants. It also has hooks that take pub/sub events, plus operations for support
 * channels, joining, search, transfer and ownership. Most members return tasks, but the Notify
 * methods that take events are synchronous; NotifyRoomRemovedAck returns a task. The using aliases
 * settle which namespace supplies RoomParticipant and the two pub/sub event types.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using RoomParticipant = Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts.RoomParticipant;
using RoomParticipantAddedEvent = Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events.RoomParticipantAddedEvent;
using RoomRemovedEvent = Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events.RoomRemovedEvent;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Services
{
    public interface IRoomService
    {
        Task<Room> CreateAsync(Room room, TimeSpan? waitJoinTimeout = null);
        Task UpdateActivityTime(Guid id, bool immediately = false);
        Task UpdateRoomsActivity(CancellationToken cancellationToken);

        Task<Room> GetAsync(Guid id);
        Task<IList<Guid>> GetRoomParticipants(Guid id);

        /// <summary>
        /// Both participant lookups share one signature; the cancellation token is nullable and
        /// defaults to null.
        /// </summary>
        Task<IEnumerable<Room>> GetByParticipantExtendedAsync(Guid participantId, CancellationToken? cancellationToken = default);
        Task<IEnumerable<Room>> GetByParticipantAsync(Guid participantId, CancellationToken? cancellationToken = default);

        /// <summary>
        /// isTransfer and requesterId are optional here, and RemoveParticipantsAsync below takes
        /// the same two optional parameters in the opposite order.
        /// </summary>
        Task AddParticipantsAsync(Guid id, IList<RoomParticipant> participants, bool isTransfer = false, Guid? requesterId = default);
        Task AddParticipantWithTimeout(Guid id, RoomParticipant participant, TimeSpan waitJoinTimeout, Guid? requesterId = default);

        /// <summary>
        /// requesterId comes before isTransfer here, the reverse of AddParticipantsAsync, so
        /// positional calls must follow this order.
        /// </summary>
        Task RemoveParticipantsAsync(Guid id, IList<Guid> participants, Guid? requesterId = default, bool isTransfer = false);
        Task RemoveParticipantsAsync(IList<Guid> participants);
        
        /// <summary>
        /// moveToArchive defaults to true, so a caller must pass false explicitly to opt out.
        /// </summary>
        Task RemoveAsync(Guid id, bool moveToArchive = true, Guid? requesterId = default);
        Task RemoveAllRoomsAsync( bool removeAdhoc, bool removeSupport);
        
        /// <summary>
        /// Takes the support channel as an int, while Room.SupportChannel uses the SupportChannel
        /// type.
        /// </summary>
        Task HandleSupportChannelChanged(int supportChannel);

        Task JoinAsync(Guid id, MessageEndPoint callerEndpoint, bool isTransfer = false);

        //Notifications

        void NotifyUserJoined(ParticipantJoinedEvent participantJoinedEvent);
        void NotifyRoomRemoved(RoomRemovedEvent roomRemovedEvent);

        void NotifyParticipantsAdded(RoomParticipantAddedEvent roomParticipantAddedEvent);

        void NotifyParticipantsRemoved(RoomParticipantsRemovedEvent roomParticipantRemovedEvent);

        void NotifyRoomSupportChannelChanged(RoomSupportChannelChangedEvent roomSupportChannelChangedEvent);

        Task  ScheduleRemovalOfInactiveRoom(Guid id);

        /// <summary>
        /// Generic over the message body, which must derive from RequestBody.
        /// </summary>
        Task NotifyRoomRemovedAck<T>(UnifiedMessage<T> message, Guid userId) where T : RequestBody;

        Task<IEnumerable<Guid>> SearchUserRooms(Guid userId, string searchText, RoomType roomType, int take = 10);

        Task<RoomTransferResponse> TransferRoom(Room room, UnifiedMessage<RoomTransferRequest> request);

        Task UpdateRoomOwner(Guid roomId, Guid userId, Guid? requesterId = default);
    }
}
