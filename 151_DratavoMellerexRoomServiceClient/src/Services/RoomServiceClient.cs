/*
 * Implements the room client as a thin adapter. Each method packs its arguments into a request
 * object and hands it to the mediator, then returns the mediator's task without awaiting it.
 * Results and failures therefore come from whichever handler serves that request.
 * NotifyUserJoinedAsync is the one exception: it writes a debug log entry and then publishes a
 * ParticipantJoinedEvent through the messaging service. The class keeps no state beyond its three
 * injected dependencies.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.RoomService.Client.Interfaces;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.RoomService.Common.Requests;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Profiles;
using Dratavo.Mellerex.Share.Model.Profiles.Requests;
using Dratavo.Mellerex.Share.PubSub.Contract;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;

namespace Dratavo.Mellerex.RoomService.Client.Services
{
    public class RoomServiceClient : IRoomServiceClient
    {
        /// <summary>
        /// Carries every request except the join notification. The result type of each Send is
        /// fixed by the type of the request passed to it.
        /// </summary>
        private readonly IMediator _mediator;
        private readonly IMessagingService _messagingService;
        private readonly ILogger<RoomServiceClient> _logger;
        public RoomServiceClient(IMediator mediator, IMessagingService messagingService, ILogger<RoomServiceClient> logger)
        {
            _mediator = mediator;
            _messagingService = messagingService;
            _logger = logger;
        }
        public Task<bool> AddParticipantAsync(Guid roomId, Guid userId)
        {
            var request = new AddParticipantRequest
            {
                RoomId = roomId,
                UserId = userId
            };

            return _mediator.Send(request);
        }

        /// <summary>
        /// Logs before publishing, so the debug entry is written even if PublishAsync then fails. A
        /// null userId is logged and published as it is.
        /// </summary>
        public async Task NotifyUserJoinedAsync(Guid roomId, Guid? userId, JoinType joinType)
        {
            _logger.LogSendingParticipantJoinedEvent(userId, roomId, joinType);

            await _messagingService.PublishAsync(new ParticipantJoinedEvent()
            {
                RoomId = roomId,
                UserId = userId,
                JoinType = joinType
            });
        }

        public Task<bool> AddParticipantsAsync(Guid roomId, IEnumerable<Guid> userIds)
        {
            // Wraps each id in a RoomParticipant with only UserId set. ToList reads userIds once,
            // here, so a lazy sequence is fully enumerated before the request is sent. An empty
            // sequence gives a request with an empty participant list.
            var participants = userIds
            .Select(userId => new RoomParticipant
            {
                UserId = userId
            })
            .ToList();

            var request = new AddParticipantsRequest
            {
                RoomId = roomId,
                Participants = participants
            };

            return _mediator.Send(request);
        }

        public Task<Room> CreateAsync(Room room)
        {
            var request = new CreateRoomRequest()
            {
                Room = room
            };

            return _mediator.Send(request);
        }

        public Task<Room> GetAsync(Guid roomId)
        {
            var request = new GetRoomRequest()
            {
                RoomId = roomId
            };

            return _mediator.Send(request);
        }
        public Task<bool> RemoveAsync(Guid roomId)
        {
            var request = new RemoveRoomRequest()
            {
                RoomId = roomId
            };

            return _mediator.Send(request);
        }
        public Task<bool> RemoveParticipantsAsync(IList<Guid> userIds)
        {
            // The request names no room: RoomId is null and only the user ids are passed, so this
            // method gives it no room to limit the removal to.
            var request = new RemoveParticipantsRequest()
            {
                RoomId = null,
                Participants = userIds
            };

            return _mediator.Send(request);
        }
        public Task<Room> GetOrCreateP2PRoomAsync(Guid sender, Guid receiver)
        {
            var request = new GetOrCreateP2PRoomRequest()
            {
                Sender = sender,
                Receiver = receiver
            };

            return _mediator.Send(request);
        }
        public Task<IEnumerable<Room>> GetByParticipantAsync(Guid userId)
        {
            var request = new GetRoomByParticipantRequest()
            {
                ParticipantId = userId
            };

            return _mediator.Send(request);
        }
        public Task<RoomProfile> GetProfileByIdAsync(Guid profileId)
        {
            // GetProfileRequest is generic, and closing it over RoomProfile makes Send return a
            // RoomProfile.
            var request = new GetProfileRequest<RoomProfile>()
            {
                ProfileId = profileId,
            };
            return _mediator.Send(request);
        }

        public Task<bool> UpdateActivityTime(Guid roomId)
        {
            var request = new UpdateActivityTimeRequest()
            {
                RoomId = roomId
            };
            return _mediator.Send(request);
        }

        public Task<IList<Guid>> GetRoomParticipants(Guid roomId)
        {
            var request = new GetRoomParticipants()
            {
                RoomId = roomId
            };

            return _mediator.Send(request);
        }

    }
    internal static partial class RoomServiceClientLogging
    {
        /// <summary>
        /// Source-generated log method that formats and writes only when Debug is enabled. Its
        /// placeholders bind to the parameters by name, so {roomId} takes the value of roomId.
        /// </summary>
        [LoggerMessage(
            Level = LogLevel.Debug,
            Message = "Sending ParticipantJoined event for user {UserId}, for room {roomId} for JoinType {JoinType}"
        )]
        public static partial void LogSendingParticipantJoinedEvent(this ILogger logger, Guid? userId, Guid roomId, JoinType joinType);
    }
}
