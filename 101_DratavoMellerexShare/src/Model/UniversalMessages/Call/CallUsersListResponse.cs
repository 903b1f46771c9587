/*
 * Lists the users connected to a call, with an optional time at which the call was established.
 */
using System.Collections.Generic;

using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallUsersListResponse : CallMessage
    {
        public string Description { get; set; }
        public IEnumerable<CallUser> ConnectedUsers { get; set; }
        public long? CallEstablishedTime { get; set; }
    }
}
