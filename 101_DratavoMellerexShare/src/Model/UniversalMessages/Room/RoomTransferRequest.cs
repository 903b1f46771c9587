/*
 * Room message carrying the room type requested for a transfer.
 */
using Dratavo.Mellerex.Share.Model.Room;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room;

public class RoomTransferRequest : RoomMessage
{
    public RoomType RoomType { get; set; }
}
