/*
 * Answers MediatR room requests by delegating to the room service. Create and get requests pass
 * straight through, so their exceptions reach the sender. Every other handler catches any
 * exception, logs it and reports failure as false, null or an empty list instead of throwing. Add
 * requests first check that the room exists, and participant removal picks an overload depending
 * on whether a room id is given.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.Handlers;

public class RoomHandler(ILogger<RoomHandler> logger, IRoomService roomService) :
    IRequestHandler<CreateRoomRequest, RoomService.Common.Contracts.Room>,
    IRequestHandler<AddParticipantRequest, bool>,
    IRequestHandler<AddParticipantsRequest, bool>,
    IRequestHandler<GetRoomRequest, RoomService.Common.Contracts.Room>,
    IRequestHandler<GetRoomParticipants, IList<Guid>>,
    IRequestHandler<RemoveRoomRequest, bool>,
    IRequestHandler<RemoveParticipantsRequest, bool>,
    IRequestHandler<GetRoomByParticipantRequest, IEnumerable<RoomService.Common.Contracts.Room>>,
    IRequestHandler<UpdateActivityTimeRequest, bool>
{
    /// <summary>
    /// No try/catch here, so a failure in CreateAsync propagates to the mediator caller.
    /// </summary>
    public Task<RoomService.Common.Contracts.Room> Handle(CreateRoomRequest request, CancellationToken cancellationToken) =>
        roomService.CreateAsync(request.Room);

    /// <summary>
    /// Returns true once removal completes and false on any exception, which is logged.
    /// </summary>
    public async Task<bool> Handle(RemoveRoomRequest request, CancellationToken cancellationToken)
    {
        try
        {
            await roomService.RemoveAsync(request.RoomId);
            
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to remove room");

            return false;
        }
    }

    public async Task<bool> Handle(RemoveParticipantsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // With a room id, removes the participants from that room and passes null as the third
            // argument. Without one, it calls the overload that takes only the participant list.
            if (request.RoomId is not null)
            {
                await roomService.RemoveParticipantsAsync(request.RoomId.Value, request.Participants, null);
            }
            else
            {
                await roomService.RemoveParticipantsAsync(request.Participants);
            }

            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to remove participants");

            return false;
        }
    }

    public Task<RoomService.Common.Contracts.Room> Handle(GetRoomRequest request, CancellationToken cancellationToken) =>
        roomService.GetAsync(request.RoomId);

    public async Task<bool> Handle(AddParticipantRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The pattern is not { } _ is true when GetAsync yields null, so a missing room
            // returns false before any add is attempted.
            if (await roomService.GetAsync(request.RoomId) is not { } _)
            {
                logger.LogError("Failed to get room by id {RoomId}", request.RoomId);

                return false;
            }

            // Wraps the single user in a one-element array and also passes that user as the
            // requester.
            await roomService.AddParticipantsAsync(request.RoomId, new[]
            {
                new RoomService.Common.Contracts.RoomParticipant { UserId = request.UserId }
            }, false, requesterId: request.UserId);

            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to add participant to room {RoomId}", request.RoomId);

            return false;
        }
    }

    public async Task<bool> Handle(AddParticipantsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            if (await roomService.GetAsync(request.RoomId) is not { } _)
            {
                logger.LogError("Failed to get room by id: {RoomId}", request.RoomId);
                return false;
            }

            // Unlike the single-user case, the requester comes from the request and may differ
            // from the participants being added.
            await roomService.AddParticipantsAsync(request.RoomId, request.Participants, false, requesterId: request.RequesterId);
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to add participants to room {RoomId}", request.RoomId);
            
            return false;
        }
    }

    /// <summary>
    /// The return type is nullable: null signals a failure, which callers can tell apart from an
    /// empty result.
    /// </summary>
    public async Task<IEnumerable<RoomService.Common.Contracts.Room>?> Handle(GetRoomByParticipantRequest request, CancellationToken cancellationToken)
    {
        try
        {
            return await roomService.GetByParticipantExtendedAsync(request.ParticipantId);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to get rooms for {ParticipantId}", request.ParticipantId);
            
            return null;
        }
    }

    public async Task<bool> Handle(UpdateActivityTimeRequest request, CancellationToken cancellationToken)
    {
        try
        {
            await roomService.UpdateActivityTime(request.RoomId, false);
            
            return true;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to update room activity time for {RoomId}", request.RoomId);
        }

        // Reached only after the catch has run, since the try returns true on success.
        return false;
    }

    public async Task<IList<Guid>> Handle(GetRoomParticipants request, CancellationToken cancellationToken)
    {
        try 
        {
            return await roomService.GetRoomParticipants(request.RoomId);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to fetch room particionats by roomId {RoomId}", request.RoomId);
            // A failure yields an empty list, so the caller sees the same result as for a room
            // with no participants.
            return new List<Guid>();
        }
    }

}
