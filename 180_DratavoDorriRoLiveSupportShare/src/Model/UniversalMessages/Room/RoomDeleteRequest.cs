namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

/// <summary>
/// Use this message to Delete a Room
/// </summary>
public class RoomDeleteRequest : RoomMessage
{
}
