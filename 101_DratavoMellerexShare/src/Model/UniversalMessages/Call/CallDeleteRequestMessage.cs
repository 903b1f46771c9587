using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    /// <summary>
    /// Request message to ask the Mellerex Server to delete (hide) a call belonging to the user.
    /// This is specifically to cater for Direct Calls that are not currently in-use.
    /// </summary>
    public class CallDeleteRequestMessage : CallMessage
    {
    }
}
