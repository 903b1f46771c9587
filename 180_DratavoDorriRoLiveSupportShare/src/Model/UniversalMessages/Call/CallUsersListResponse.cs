/*
 * Returns a call's connected users with a description and the optional established time.
 */
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallUsersListResponse : CallMessage
{
    public string Description { get; set; }
    public IEnumerable<CallUser> ConnectedUsers { get; set; }
    public long? CallEstablishedTime { get; set; }
}
