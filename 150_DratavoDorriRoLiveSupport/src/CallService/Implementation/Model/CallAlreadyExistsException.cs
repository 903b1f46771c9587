/*
 * An exception that carries the room id and the existing call when a room already has an active
 * call.
 */
namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;

public class CallAlreadyExistsException : Exception
{
    public Guid RoomId { get; }

    public CallContextModel? Call { get; set; }

    /// <summary>
    /// Leaves RoomId as Guid.Empty and Call as null.
    /// </summary>
    public CallAlreadyExistsException() { }

    public CallAlreadyExistsException(Guid roomId, CallContextModel call)
        : base($"There is already an active call in room {roomId}")
    {
        RoomId = roomId;
        Call = call;
    }
}
