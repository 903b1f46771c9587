/*
 * Serves MediatR requests for rooms by passing each one to the shared room service. Every handler
 * except room creation and room lookup catches exceptions, logs them and returns a fallback
 * instead: false, null or an empty list. Senders therefore see most failures as values, while
 * errors from the two unguarded handlers reach them as exceptions. None of the handlers pass the
 * cancellation token on.
 */
using System.Collections.Generic;
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.RoomService.Common.Requests;
using Dratavo.Mellerex.RoomService.Common.Services;

namespace Dratavo.Mellerex.RoomService.Host.Common.Handlers;

public class RoomHandler :
    IRequestHandler<CreateRoomRequest, Room>,
    IRequestHandler<AddParticipantRequest, bool>,
    IRequestHandler<AddParticipantsRequest, bool>,
    IRequestHandler<GetRoomRequest, Room>,
    IRequestHandler<GetRoomParticipants, IList<Guid>>,
    IRequestHandler<RemoveRoomRequest, bool>,
    IRequestHandler<RemoveParticipantsRequest, bool>,
    IRequestHandler<GetOrCreateP2PRoomRequest, Room>,
    IRequestHandler<GetRoomByParticipantRequest, IEnumerable<Room>>,
    IRequestHandler<UpdateActivityTimeRequest, bool>
{
    private readonly ILogger<RoomHandler> _logger;
    private readonly IRoomService _roomService;


    /// <summary>
    /// Initializes a new instance of the <see cref="RoomHandler"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="roomService">The service.</param>
    public RoomHandler(ILogger<RoomHandler> logger, IRoomService roomService)
    {
        _logger = logger;
        _roomService = roomService;
    }

    /// <summary>
    /// Unlike the controller, this omits the join timeout argument, and any exception goes straight
    /// to the sender.
    /// </summary>
    public Task<Room> Handle(CreateRoomRequest request, CancellationToken cancellationToken)
    {
        return _roomService.CreateAsync(request.Room);
    }

    public async Task<bool> Handle(RemoveRoomRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // True means the service call completed; any exception is logged and turned into
            // false.
            await _roomService.RemoveAsync(request.RoomId);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to remove room");
            return false;
        }
    }

    public async Task<bool> Handle(RemoveParticipantsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // A RoomId selects the overload scoped to that room; null selects the overload that
            // takes only the participant list.
            if (request.RoomId != null)
                await _roomService.RemoveParticipantsAsync(request.RoomId.Value, request.Participants);
            else
                await _roomService.RemoveParticipantsAsync(request.Participants);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to remove participants");
            return false;
        }
    }


    public Task<Room> Handle(GetRoomRequest request, CancellationToken cancellationToken)
    {
        return _roomService.GetAsync(request.RoomId);
    }

    public async Task<bool> Handle(AddParticipantRequest request, CancellationToken cancellationToken)
    {
       try
       {
           // A missing room gives false without calling the add, so the service is not asked to
           // add to an unknown room.
           if (await _roomService.GetAsync(request.RoomId) == null)
           {
               _logger.LogError("Failed to get room by id {RoomId}", request.RoomId);
               return false;
           }

            // The single user becomes a one-element array holding a RoomParticipant with only
            // UserId set, so both add requests share one service method.
            await _roomService.AddParticipantsAsync(request.RoomId, new[] { new RoomParticipant() { UserId = request.UserId } });

            return true;
       }
       catch (Exception ex)
       {
           _logger.LogError(ex, "Failed to add participant to room {RoomId}", request.RoomId);
           return false;
       }
    }

    public async Task<bool> Handle(AddParticipantsRequest request, CancellationToken cancellationToken)
    {
       try
       {
           if (await _roomService.GetAsync(request.RoomId) == null)
           {
                _logger.LogError("Failed to get room by id: {RoomId}", request.RoomId);
               return false;
           }
            
            // The request's participants are passed on as given, with no filtering of empty or
            // duplicate entries here.
            await _roomService.AddParticipantsAsync(request.RoomId, request.Participants);

            return true;
       }
       catch (Exception ex)
       {
           _logger.LogError(ex, "Failed to add participants to room {RoomId}", request.RoomId);
           return false;
       }
    }

    public async Task<Room> Handle(GetOrCreateP2PRoomRequest request, CancellationToken cancellationToken)
    {
        try
        {
            return await _roomService.GetOrCreateP2PRoomAsync(request.Sender, request.Receiver);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get P2P room for {Sender} and {Receiver}", request.Sender,
                request.Receiver);
            // Null signals failure, so callers must check it before using the room.
            return null;
        }
    }

    public async Task<IEnumerable<Room>> Handle(GetRoomByParticipantRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Uses the extended lookup, not the GetByParticipantAsync that the controller uses.
            // Failure gives null, which differs from an empty result.
            return await _roomService.GetByParticipantExtendedAsync(request.ParticipantId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get rooms for {ParticipantId}", request.ParticipantId);
            return null;
        }
    }

    public async Task<bool> Handle(UpdateActivityTimeRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Updates a single room's activity time, separately from the background loop's bulk
            // update.
            await _roomService.UpdateActivityTime(request.RoomId);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update room activity time for {RoomId}", request.RoomId);
            return false;
        }
    }

    //GetRoomParticipants

    public async Task<IList<Guid>> Handle(GetRoomParticipants request, CancellationToken cancellationToken)
    {
        try
        {
            return await _roomService.GetRoomParticipants(request.RoomId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to fetch room particionats by roomId {RoomId}", request.RoomId);
           // An empty list is returned on failure, so it cannot be told apart from a room with no
           // participants.
           return new List<Guid>();
        }
    }
}
