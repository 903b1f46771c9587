/*
 * Request to join the room given by the inherited RoomId.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

public class RoomJoinRequest : RoomMessage
{
}
