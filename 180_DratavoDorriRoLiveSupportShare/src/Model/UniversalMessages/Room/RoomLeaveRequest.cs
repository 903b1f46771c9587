namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

/// <summary>
/// Leave Room request
/// </summary>
public class RoomLeaveRequest : RoomMessage
{
}
