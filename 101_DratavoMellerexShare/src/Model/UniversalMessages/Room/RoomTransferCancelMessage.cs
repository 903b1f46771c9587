/*
 * Room message carrying an integer transaction id and marked with the cancel-message interface.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room;

public class RoomTransferCancelMessage : RoomMessage, ICancelMessage
{
    public int  TransactionId { get; set; }
}
