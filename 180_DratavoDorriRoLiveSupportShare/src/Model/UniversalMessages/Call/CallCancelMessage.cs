/*
 * A call message that cancels an operation identified by an integer transaction id.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallCancelMessage : CallMessage, ICancelMessage
{
    public int TransactionId { get; set; }
}
