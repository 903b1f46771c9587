/*
 * Room message with a TransactionId, implementing ICancelMessage alongside the inherited RoomId.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

public class RoomTransferCancelMessage : RoomMessage, ICancelMessage
{
    public int TransactionId { get; set; }
}
