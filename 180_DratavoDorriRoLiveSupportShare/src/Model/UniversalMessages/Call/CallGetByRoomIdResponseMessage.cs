/*
 * Returns a call's room, start time, optional established time, type, status and participants as
 * CallUser entries.
 */
using System;
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallGetByRoomIdResponseMessage : CallMessage
{
    public Guid RoomId { get; set; }
    public long StartTime { get; set; }
    /// <summary>
    /// Nullable, so the reply can carry no established time for the call.
    /// </summary>
    public long? CallEstablishedTime { get; set; }
    public CallType CallType { get; set; }
    public CallStatus CallStatus { get; set; }
    public IEnumerable<CallUser> Participants { get; set; }
}
