/*
 * Request naming a room by RoomId alone, with no fields added.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

public class RoomUpdateActivityRequest : RoomMessage
{
}
