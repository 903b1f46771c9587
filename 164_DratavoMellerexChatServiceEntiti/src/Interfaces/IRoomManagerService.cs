using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Entities.Interfaces;

public interface IRoomManagerService
{
    /// <summary>
    ///   Get or create a Person to Person Rooms.
    /// </summary>
    /// <param name="calleeId">the Callee Id</param>
    /// <param name="callerId">the Caller Id</param>
    /// <returns>Room</returns>
    Task<Room> GetOrCreateP2PRoom(Guid callerId, Guid calleeId);

    /// <summary>
    ///   Get Room details.
    /// </summary>
    /// <param name="callerId">(Optional) Id of the user.</param>
    /// <param name="roomId">The target room id.</param>
    /// <returns>Room.</returns>
    Task<Room> GetGroupRoom(Guid? callerId, Guid roomId);

    /// <summary>
    /// Create a new Group chat room
    /// </summary>
    /// <param name="caller">the room owner</param>
    /// <param name="roomConstraints">constraints of the new room</param>
    Task<Room> AddGroupRoom(Guid caller, RoomConstraints roomConstraints);

    /// <summary>
    /// Get the chat room history for the given user
    /// </summary>
    /// <param name="userId">user id to get the history to</param>
    /// <returns> the chat room history of the given user </returns>
    Task<List<ChatRoomHistory>> GetUserHistory(Guid userId);

    /// <summary>
    /// Add new Participants
    /// </summary>
    bool AddParticipants(Guid roomId, IEnumerable<Guid> participants);

    /// <summary>
    /// Close a room
    /// </summary>
    /// <param name="roomId">The Id of room to close. </param>
    Task<bool> CloseRoom(Guid roomId);

    /// <summary>
    /// Sends Invite for new and existing participants.
    /// </summary>
    /// <param name="roomId">Room Id</param>
    /// <param name="participants">Participant list to invite</param>
    /// <returns>Nothing.</returns>
    Task InviteRoomParticipants(Guid roomId, IEnumerable<Guid> participants);

    /// <summary>
    /// Handles the removal of a room.
    /// </summary>
    /// <param name="roomId">Id of the removed room.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Task.</returns>
    Task HandleRoomRemoved(Guid roomId, CancellationToken cancellationToken);

    Task PublishRoomParticipants(Guid roomId);
}
