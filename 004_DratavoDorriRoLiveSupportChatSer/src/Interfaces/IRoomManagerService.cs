using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;

/// <summary>
/// Manages chat rooms: lookup, creation, participants, invitations, closing and removal.
/// </summary>
public interface IRoomManagerService
{
    /// <summary>
    ///     Gets chat room by id.
    /// </summary>
    /// <param name="callerId">The id of the user who called the method.</param>
    /// <param name="roomId">The id of the chat room.</param>
    /// <param name="ignoreAccessCheck">true: Will ignore user access check if the room exists.</param>
    Task<Room> GetRoom(Guid? callerId, Guid roomId, bool ignoreAccessCheck = false);

    /// <summary>
    ///     Adds new chat room of the requested <see cref="RoomType" /> and returns the path and name of the created room.
    /// </summary>
    /// <param name="caller">The caller of the request service.</param>
    /// <param name="roomConstraints">The constraints for the room being created.</param>
    Task<Room> AddRoom(Guid caller, RoomConstraints roomConstraints);

    /// <summary>
    ///     Gets room history.
    /// </summary>
    /// <param name="userId">The user id.</param>
    Task<List<ChatRoomHistory>> GetUserHistory(Guid userId);

    /// <summary>
    ///     Adds a participant to the specified room.
    /// </summary>
    /// <param name="roomId">The id of the room to add participants to.</param>
    /// <param name="participants">The participants to add to the room.</param>
    /// <param name="requesterId">The id of the requester.</param>
    /// <returns>true if the participant creation was successfull</returns>
    bool AddParticipants(Guid roomId, IEnumerable<Guid> participants, Guid? requesterId = null);

    /// <summary>
    ///     Closes the room along with all the messages, participants.
    /// </summary>
    /// <returns>True is the room is closed. Otherwise, False</returns>
    Task<bool> CloseRoom(Guid roomId);

    /// <summary>
    ///     Invites the users to the specified room.
    /// </summary>
    /// <param name="roomId">The identification of the chat room</param>
    /// <param name="participants">The participants to invite to the room</param>
    Task InviteRoomParticipants(Guid roomId, IEnumerable<Guid>? participants);

    /// <summary>
    /// Reacts to a room having been removed; the cancellation token lets a shutdown stop the
    /// cleanup work.
    /// </summary>
    Task HandleRoomRemoved(Guid roomId, CancellationToken cancellationToken);

    /// <summary>
    /// Publishes the current participant list of the room.
    /// </summary>
    Task PublishRoomParticipants(Guid roomId);
}
