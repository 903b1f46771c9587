/*
 * Declares the room operations callers use: fetching, creating and removing rooms, managing
 * participants, looking up a room profile, recording activity and announcing that a user joined.
 * Every member is asynchronous. RoomServiceClient implements it by sending requests through a
 * mediator and by publishing one event.
 */
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.Share.Model.Profiles;
using Dratavo.Mellerex.Share.PubSub.Contract;

namespace Dratavo.Mellerex.RoomService.Client.Interfaces
{
    public interface IRoomServiceClient
    {
        Task<Room> GetOrCreateP2PRoomAsync(Guid sender, Guid receiver);
        Task<Room> GetAsync(Guid roomId);
        Task<Room> CreateAsync(Room room);
        Task<bool> AddParticipantAsync(Guid roomId, Guid userId);
        Task NotifyUserJoinedAsync(Guid roomId, Guid? userId, JoinType joinType);
        Task<bool> AddParticipantsAsync(Guid roomId, IEnumerable<Guid> userIds);
        Task<bool> RemoveAsync(Guid roomId);
        Task<bool> RemoveParticipantsAsync(IList<Guid> userIds);
        Task<IEnumerable<Room>> GetByParticipantAsync(Guid userId);
        Task<IList<Guid>> GetRoomParticipants(Guid roomId);
        Task<RoomProfile> GetProfileByIdAsync(Guid profileId);
        Task<bool> UpdateActivityTime(Guid roomId);
    }
}
