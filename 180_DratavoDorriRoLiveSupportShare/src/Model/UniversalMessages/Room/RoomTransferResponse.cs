/*
 * Reply to a room transfer, stating whether it was accepted.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

public class RoomTransferResponse : RoomMessage
{
    public bool Accepted { get; set; }
}
