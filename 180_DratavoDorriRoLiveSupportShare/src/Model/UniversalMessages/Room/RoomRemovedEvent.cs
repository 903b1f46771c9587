/*
 * Event naming a removed room solely through the inherited RoomId.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

public class RoomRemovedEvent : RoomMessage
{
}
