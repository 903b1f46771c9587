/*
 * Asks for the connected users of the call given by CallId.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallUsersListRequest : CallMessage
    {
        public string Description { get; set; }
    }
}
