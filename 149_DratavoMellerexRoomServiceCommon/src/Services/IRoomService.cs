using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Room;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;

namespace Dratavo.Mellerex.RoomService.Common.Services
{
    public interface IRoomService
    {
        Task<Room> CreateAsync(Room room, TimeSpan? waitJoinTimeout = null);
        Task UpdateActivityTime(Guid id, bool immediately = false);
        Task UpdateRoomsActivity(CancellationToken cancellationToken);

        Task<Room> GetAsync(Guid id);
        Task<IList<Guid>> GetRoomParticipants(Guid id);
        Task<Room> GetOrCreateP2PRoomAsync(Guid sender, Guid receiver);

        Task<IEnumerable<Room>> GetByParticipantExtendedAsync(Guid participantId, CancellationToken? cancellationToken = default);
        Task<IEnumerable<Room>> GetByParticipantAsync(Guid participantId, CancellationToken? cancellationToken = default);

        Task AddParticipantsAsync(Guid id, IList<RoomParticipant> participants, bool isTransfer = false);
        Task AddParticipantWithTimeout(Guid id, RoomParticipant participant, TimeSpan waitJoinTimeout);

        Task RemoveParticipantsAsync(Guid id, IList<Guid> participants, Guid? requesterId = default);
        Task RemoveParticipantsAsync(IList<Guid> participants);
        
        Task RemoveAsync(Guid id, bool moveToArchive = true, Guid? requesterId = default);
        Task RemoveAllRoomsAsync( bool removeAdhoc, bool removeSupport);
        
        Task HandleSupportChannelChanged(int supportChannel);

        Task JoinAsync(Guid id, MessageEndPoint callerEndpoint, bool isTransfer = false);

        //Notifications

        void NotifyUserJoined(ParticipantJoinedEvent participantJoinedEvent);
        void NotifyRoomRemoved(RoomRemovedEvent roomRemovedEvent);

        void NotifyParticipantsAdded(RoomParticipantAddedEvent roomParticipantAddedEvent);

        void NotifyParticipantsRemoved(RoomParticipantsRemovedEvent roomParticipantRemovedEvent);

        void NotifyRoomSupportChannelChanged(RoomSupportChannelChangedEvent roomSupportChannelChangedEvent);

        Task  ScheduleRemovalOfInactiveRoom(Guid id);

        Task NotifyRoomRemovedAck<T>(UnifiedMessage<T> message, Guid userId) where T : RequestBody;

        Task<IEnumerable<Guid>> SearchUserRooms(Guid userId, string searchText, RoomType roomType, int take = 10);

        Task<RoomTransferResponse> TransferRoom(Room room, UnifiedMessage<RoomTransferRequest> request);

        Task UpdateRoomOwner(Guid roomId, Guid userId);
    }
}
