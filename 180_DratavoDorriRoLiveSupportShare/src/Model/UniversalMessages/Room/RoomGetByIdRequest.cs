/*
 * Asks for one room by the RoomId inherited from RoomMessage.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

public class RoomGetByIdRequest : RoomMessage
{
}
