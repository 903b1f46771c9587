/*
 * Signals leaving a call, with a free-text reason.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallLeaveMessage : CallMessage
{
    public string Reason { get; set; }
}
