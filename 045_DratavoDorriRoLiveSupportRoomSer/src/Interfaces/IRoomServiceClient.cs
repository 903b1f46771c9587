using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;

/// <summary>
/// Contract for the room service client. Every member returns a task, and none of them checks its
/// arguments here, so the constraints stated below have to be kept by callers.
/// </summary>
public interface IRoomServiceClient
{
    /// <summary>
    /// Retrieves details of a room with the specified room ID.
    /// </summary>
    /// <param name="roomId">The unique identifier of the room to retrieve.</param>
    /// <returns>A <see cref="Task{Room}"/> representing the asynchronous operation, containing the room  information if
    /// the room exists; otherwise, <see langword="null"/>.</returns>
    Task<Room> GetAsync(Guid roomId);

    /// <summary>
    /// Creates the specified room.
    /// </summary>
    Task<Room> CreateAsync(Room room);

    /// <summary>
    /// Adds a participant to a specific room.
    /// </summary>
    /// <remarks>This method sends an asynchronous request to add the specified participant to the
    /// specified room.</remarks>
    /// <param name="roomId">The unique identifier of the room to which the participant will be added.</param>
    /// <param name="userId">The unique identifier of the participant to be added to the room.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains <see langword="true"/> if the  participant
    /// was successfully added; otherwise, <see langword="false"/>.</returns>
    Task<bool> AddParticipantAsync(Guid roomId, Guid userId);

    /// <summary>
    /// Sends a notification that a user has joined a room asynchronously.
    /// </summary>
    /// <remarks>This method publishes a <see cref="ParticipantJoinedEvent"/> to indicate that a user has
    /// joined the specified room. The operation is performed asynchronously and does not return a value.</remarks>
    /// <param name="roomId">The unique identifier of the room the user joined. Cannot be empty.</param>
    /// <param name="userId">The unique identifier of the joined user. Cannot be empty.</param>
    /// <param name="joinType">The type of join made by the user.</param>
    Task NotifyUserJoinedAsync(Guid roomId, Guid? userId, JoinType joinType = JoinType.Chat);

    /// <summary>
    /// Asynchronously adds multiple participants to the specified room.
    /// </summary>
    /// <remarks>The method constructs an internal request with the specified room ID and the list of user
    /// IDs, then sends the request to the mediator for processing. The operation is performed asynchronously, and the
    /// result indicates whether all participants were successfully added.</remarks>
    /// <param name="roomId">The unique identifier of the room to which participants will be added.</param>
    /// <param name="userIds">A collection of user IDs representing the participants to be added to the room. Cannot be null or empty.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains <see langword="true"/> if all
    /// participants were successfully added; otherwise, <see langword="false"/>.</returns>
    Task<bool> AddParticipantsAsync(Guid roomId, IEnumerable<Guid> userIds, Guid? requesterId = null);

    /// <summary>
    /// Attempts to remove a room with the specified identifier.
    /// </summary>
    /// <remarks>This method sends a request to remove the room.</remarks>
    /// <param name="roomId">The unique identifier of the room to be removed.</param>
    /// <returns>A task that represents the asynchronous operation. The task result is <see langword="true"/> if the room was successfully
    /// removed; otherwise, <see langword="false"/>.</returns>
    Task<bool> RemoveAsync(Guid roomId);

    /// <summary>
    /// Asynchronously removes multiple participants from a room.
    /// </summary>
    /// <param name="userIds">A list of unique identifiers (GUIDs) representing the users to be removed.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains <see langword="true"/> if the
    /// participants were successfully removed; otherwise, <see langword="false"/>.</returns>
    Task<bool> RemoveParticipantsAsync(IList<Guid> userIds);

    /// <summary>
    /// Asynchronously retrieves a list of rooms associated with a specified participant.
    /// </summary>
    /// <param name="userId">The unique identifier of the participant.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains an <see cref="IEnumerable{Room}"/>
    /// of rooms associated with the specified participant.</returns>
    Task<IEnumerable<Room>> GetByParticipantAsync(Guid userId);

    /// <summary>
    /// Retrieves the unique identifiers of all participants in the specified room.
    /// </summary>
    /// <remarks>This method sends an asynchronous request to retrieve the participant IDs for the specified
    /// room. Ensure that the provided room ID is valid and corresponds to an existing room.</remarks>
    /// <param name="roomId">The unique identifier of the room for which to retrieve participants. Must reference a valid, existing room.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of unique identifiers
    /// for all participants in the room.
    /// </returns>
    Task<IList<Guid>> GetRoomParticipants(Guid roomId);

    /// <summary>
    /// Retrieves a room profile asynchronously by its unique identifier.
    /// </summary>
    /// <remarks>This method sends a request to retrieve a room profile based on the provided identifier.
    /// The operation is performed asynchronously and does not block the calling thread.</remarks>
    /// <param name="profileId">The unique identifier of the room profile to retrieve.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the <see cref="RoomProfile"/> associated
    /// with the specified identifier, or <see langword="null"/> if no profile is found.</returns>
    Task<RoomProfile> GetProfileByIdAsync(Guid profileId);

    /// <summary>
    /// Asynchronously updates the activity time for the specified room.
    /// </summary>
    /// <param name="roomId">The unique identifier of the room whose activity time is to be updated.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains <see langword="true"/> if the
    /// activity time was successfully updated; otherwise, <see langword="false"/>.</returns>
    Task<bool> UpdateActivityTime(Guid roomId);
}
