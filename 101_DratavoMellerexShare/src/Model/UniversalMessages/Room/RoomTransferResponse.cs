/*
 * Room message reporting whether a transfer was accepted.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room;

public class RoomTransferResponse: RoomMessage
{
    public bool Accepted { get; set; }
}
