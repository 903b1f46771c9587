/*
 * Exposes room endpoints under room/api/v1/Rooms to authenticated callers and ties ownership to
 * the caller's Mellerex participant id. Creation stamps that id as the owner, and deletion is
 * allowed only for that owner.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.Controllers;

[Route("room/api/v1/[controller]")]
[Authorize]
[ApiController]
[Obsolete("XS-39836")]
public class RoomsController(IRoomService service, ILogger<RoomsController> logger,
    IParticipantService participantService) : ControllerBase
{
    [HttpGet("participant/{id}")]
    public async Task<IActionResult> GetByParticipantIdAsync(Guid id)
    {
        var rooms = await service.GetByParticipantAsync(id);

        return Ok(rooms);
    }

    [HttpPost]
    public async Task<ActionResult<Room>> CreateAsync(Room room, TimeSpan? waitJoinTimeout = null)
    {
        try
        {
            // The owner always comes from the authenticated user and overwrites any OwnerId sent
            // in the request body.
            room.OwnerId = await  participantService.GetCurrentUserMellerexParticipantId(User);
            await service.CreateAsync(room, waitJoinTimeout);
        }
        catch (TimeoutException ex)
        {
            logger.LogError(ex, "Timeout while waiting for participants to join");

            // A timeout while the service waits for participants to join becomes HTTP 408. Other
            // exceptions are not caught here.
            return StatusCode(408);
        }
        
        // Returns 201 with a location built from the named route and the new room's id.
        return CreatedAtRoute(Resource.LiveSupport.Room.Id, new { id = room.Id.ToString() }, room);
    }

        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteAsync(Guid id)
        {
            var room = await service.GetAsync(id);
            
            // The lookup comes before the ownership check, so a missing room yields 404 even for a
            // caller who is not the owner.
            if (room is null)
            {
                return NotFound();
            }

            var currentParticipantId = await participantService.GetCurrentUserMellerexParticipantId(User);

            if (room.OwnerId != currentParticipantId)
            {
                return Forbid();
            }

            await service.RemoveAsync(id);

            return NoContent();
        }

        [HttpPost("remove")]
        [IgnoreAntiforgeryToken]
        public async Task<IActionResult> DeleteRoomBeaconApi([FromBody] RemoveRoomPostRequest request)
        {
            // Accepts the room id in a POST body and reuses DeleteAsync, so the same 404, 403 and
            // 204 outcomes apply.
            return await DeleteAsync(request.RoomId);
        }
    }
