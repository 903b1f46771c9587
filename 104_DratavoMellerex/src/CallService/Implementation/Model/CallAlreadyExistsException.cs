/*
 * Signals that a room already has an active call, carrying that room id and call; the
 * parameterless constructor leaves both unset.
 */
namespace Dratavo.Mellerex.CallService.Implementation.Model;

public class CallAlreadyExistsException : Exception
{
    public Guid RoomId { get; }
    public CallContextModel Call { get; set; }
    
    public CallAlreadyExistsException()
    {
    }

    public CallAlreadyExistsException(Guid roomId, CallContextModel call) : base($"There is already an active call in room {roomId}") { RoomId = roomId; Call = call; }
}
