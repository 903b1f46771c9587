/*
 * Replies to a call creation with the call type, mode and room, the participants, and the ICE
 * servers a client needs to connect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallCreateResponseMessage : CallMessage
{
    /// <summary>
    /// EnumDataType accepts only defined CallType members, so an out-of-range integer fails
    /// validation.
    /// </summary>
    [Required]
    [EnumDataType(typeof(CallType))]
    public CallType CallType { get; set; }
    public CallMode CallMode { get; set; }
    public Guid RoomId { get; set; }
    public IEnumerable<CallParticipantStatus> Participants { get; set; }
    public List<IceServerSettingContract> IceServers { get; set; }
}
