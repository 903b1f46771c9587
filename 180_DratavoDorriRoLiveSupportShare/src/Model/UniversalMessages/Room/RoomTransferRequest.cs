/*
 * Room transfer request that adds a RoomType to the inherited RoomId.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

using Dratavo.DorriRo.LiveSupport.Share.Model.Room;

public class RoomTransferRequest : RoomMessage
{
    public RoomType RoomType { get; set; }
}
