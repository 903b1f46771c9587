/*
 * Each call is turned into a request object and handed to the MediatR mediator, and the mediator's
 * task is returned unchanged, so results, nulls and exceptions come from whichever handler is
 * registered for that request type. NotifyUserJoinedAsync is the one exception: it writes a debug
 * log entry and then publishes a ParticipantJoinedEvent through the messaging service instead of
 * the mediator. Between calls the class keeps only the three injected dependencies, and its
 * methods need no call order.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles.Requests;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using RoomParticipant = Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts.RoomParticipant;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Client.Services;

public class RoomServiceClient(IMediator mediator, IMessagingService messagingService, ILogger<RoomServiceClient> logger) : IRoomServiceClient
{
    public Task<bool> AddParticipantAsync(Guid roomId, Guid userId)
    {
        var request = new AddParticipantRequest { RoomId = roomId, UserId = userId };
        return mediator.Send(request);
    }

    /// <summary>
    /// The interface gives joinType a default of Chat but this signature has none, so the default
    /// applies only when the call is made through IRoomServiceClient; code that calls
    /// RoomServiceClient directly must pass joinType.
    /// </summary>
    public async Task NotifyUserJoinedAsync(Guid roomId, Guid? userId, JoinType joinType)
    {
        // The log entry is written before publishing, so it appears even if PublishAsync throws.
        logger.LogSendingParticipantJoinedEvent(userId, roomId, joinType);
        await messagingService.PublishAsync(new ParticipantJoinedEvent { RoomId = roomId, UserId = userId, JoinType = joinType });
    }

    public Task<bool> AddParticipantsAsync(Guid roomId, IEnumerable<Guid> userIds, Guid? requesterId = null)
    {
        // ToList enumerates userIds once, here, so a lazy sequence is read before the request is
        // sent; each id becomes a RoomParticipant with only UserId set, and a null userIds throws
        // from Select.
        var participants = userIds.Select(userId => new RoomParticipant { UserId = userId }).ToList();

        var request = new AddParticipantsRequest
        {
            RoomId = roomId,
            Participants = participants,
            RequesterId = requesterId
        };

        return mediator.Send(request);
    }

    public Task<Room> CreateAsync(Room room)
    {
        var request = new CreateRoomRequest { Room = room };
        return mediator.Send(request);
    }

    public Task<Room> GetAsync(Guid roomId)
    {
        var request = new GetRoomRequest { RoomId = roomId };
        return mediator.Send(request);
    }

    public Task<bool> RemoveAsync(Guid roomId)
    {
        var request = new RemoveRoomRequest { RoomId = roomId };
        return mediator.Send(request);
    }

    public Task<bool> RemoveParticipantsAsync(IList<Guid> userIds)
    {
        // RoomId is null, so the request names only the users and leaves it to the handler to
        // decide which rooms they are removed from.
        var request = new RemoveParticipantsRequest { RoomId = null, Participants = userIds };
        return mediator.Send(request);
    }

    public Task<IEnumerable<Room>> GetByParticipantAsync(Guid userId)
    {
        var request = new GetRoomByParticipantRequest { ParticipantId = userId };
        return mediator.Send(request);
    }

    public Task<RoomProfile> GetProfileByIdAsync(Guid profileId)
    {
        // MediatR picks the handler by the closed generic type, so this goes to the handler
        // registered for GetProfileRequest<RoomProfile>.
        var request = new GetProfileRequest<RoomProfile> { ProfileId = profileId };
        return mediator.Send(request);
    }

    public Task<bool> UpdateActivityTime(Guid roomId)
    {
        var request = new UpdateActivityTimeRequest { RoomId = roomId };
        return mediator.Send(request);
    }

    public Task<IList<Guid>> GetRoomParticipants(Guid roomId)
    {
        // GetRoomParticipants here is the request class from the Requests namespace, not this
        // method of the same name.
        var request = new GetRoomParticipants { RoomId = roomId };
        return mediator.Send(request);
    }
}

internal static partial class RoomServiceClientLogging
{
    /// <summary>
    /// This is an extension method for logging sending a participant joined event. Because it has the LoggerMessage
    /// source generator as an attribute, it will automatically implement the message to perform efficient logging.
    /// </summary>
    /// <param name="logger">The logger used for writing messages.</param>
    /// <param name="userId">The user joined the room.</param>
    /// <param name="roomId">The room id the user attempted to join.</param>
    /// <param name="joinType">The join type to show how to find the user.</param>
    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Sending ParticipantJoined event for user {UserId}, for room {roomId} for JoinType {JoinType}")]
    public static partial void LogSendingParticipantJoinedEvent(this ILogger logger, Guid? userId, Guid roomId, JoinType joinType);
}
