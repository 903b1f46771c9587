/*
 * Answers a join request with the room, the call start time, the join time and optional
 * established time, the call mode, the current participants, and the ICE servers for connecting.
 */
using System;
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallJoinResponseMessage : CallMessage
{
    public Guid RoomId { get; set; }
    public long StartTime { get; set; }
    public long JoinTime { get; set; }
    public long? CallEstablishedTime { get; set; }
    public CallMode CallMode { get; set; }

    public IEnumerable<CallUser> Participants { get; set; }
    public List<IceServerSettingContract> IceServers { get; set; }
}
