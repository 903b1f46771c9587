/*
 * Leave message that adds a free-text Reason to the CallMessage fields.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallLeaveMessage : CallMessage
    {
        public string Reason { get; set; }
    }
}
