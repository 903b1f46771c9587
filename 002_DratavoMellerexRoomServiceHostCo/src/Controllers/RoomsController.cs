using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.RoomService.Common.Requests;
using Dratavo.Mellerex.RoomService.Common.Services;

namespace Dratavo.Mellerex.RoomService.Host.Common.Controllers;

/// <summary>
/// Room controller.
/// </summary>
[Obsolete("XS-39836")]
[Route("room/api/v1/[controller]")]
[Authorize]
[ApiController]
public class RoomsController : ControllerBase
{
    private readonly IRoomService _roomService;
    private readonly ILogger<RoomsController> _logger;
    private readonly IParticipantService _participantService;

    /// <summary>
    /// Initializes a new instance of the <see cref="RoomsController"/> class.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="participantService">The participant service.</param>
    public RoomsController(IRoomService service, ILogger<RoomsController> logger, IParticipantService participantService)
    {
        _roomService = service;
        _logger = logger;
        _participantService = participantService;
    }

    /// <summary>
    /// Gets the rooms by participant identifier asynchronous.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>Task&lt;IActionResult&gt;.</returns>
    [HttpGet("participant/{id}")]
    public async Task<IActionResult> GetByParticipantIdAsync(Guid id)
    {
        var rooms = (await _roomService.GetByParticipantAsync(id)).Where(r => r.IsP2P == false);
        return Ok(rooms);
    }

    /// <summary>
    /// Creates the asynchronous.
    /// </summary>
    /// <param name="room">The room.</param>
    /// <param name="waitJoinTimeout">Duration to wait till all the participants are joined. If it's NULL, this method won't wait</param>
    /// <returns>Task&lt;ActionResult&lt;Room&gt;&gt;.</returns>
    [HttpPost]
    public async Task<ActionResult<Room>> CreateAsync(Room room, TimeSpan? waitJoinTimeout = default)
    {
        try
        {
            room.OwnerId = await _participantService.GetCurrentUserMellerexParticipantId(User);

            await _roomService.CreateAsync(room, waitJoinTimeout);

            return CreatedAtRoute("", new { id = room.Id.ToString() }, room);
        }
        catch (TimeoutException ex)
        {
            _logger.LogError(ex, "Timeout while waiting for participants to join");
            return StatusCode((int)HttpStatusCode.RequestTimeout);
        }
    }

    /// <summary>
    /// Deletes the asynchronous.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>Task&lt;IActionResult&gt;.</returns>
    [HttpDelete("{id}")]
    public async Task<IActionResult> DeleteAsync(Guid id)
    {
        var t = await _roomService.GetAsync(id);
        if (t == null)
        {
            return NotFound();
        }

        var participantId = await _participantService.GetCurrentUserMellerexParticipantId(User);
        if (t.OwnerId != participantId && !(await _roomService.GetByParticipantAsync(participantId)).Any(r => r.Id == id))
        {
            return Forbid();
        }

        await _roomService.RemoveAsync(id);


        return NoContent();
    }

    /// <summary>
    /// Console room beacon call triggered when room has been closed (i.e. in exception scenarios)
    /// </summary>
    [HttpPost("remove")]
    [IgnoreAntiforgeryToken]
    public async Task<IActionResult> DeleteRoomBeaconApi([FromBody] RemoveRoomPostRequest request)
    {
        return await DeleteAsync(request.RoomId);
    }
}
