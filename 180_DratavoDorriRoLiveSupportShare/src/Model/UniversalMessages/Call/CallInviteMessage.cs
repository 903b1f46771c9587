/*
 * Describes an invitation to a call: its required type, an optional mode and room, the users
 * already connected, an invitation text, a silent flag and ICE servers; the nullable Accepted and
 * RejectReason let a message carry or omit an answer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallInviteMessage : CallMessage
{
    [Required]
    [EnumDataType(typeof(CallType))]
    public CallType CallType { get; set; }
    /// <summary>
    /// EnumDataType treats null as valid, so an absent mode passes validation, while a value that
    /// is set must be a defined CallMode.
    /// </summary>
    [EnumDataType(typeof(CallMode))]
    public CallMode? CallMode { get; set; }
    public Guid? RoomId { get; set; }
    public IEnumerable<MessageEndPoint> ConnectedUsers { get; set; }
    public bool? Accepted { get; set; }
    public string InvitationMessage { get; set; }
    /// <summary>
    /// Indicates whether the invited party will get a notification or not
    /// </summary>
    public bool SilentInvite { get; set; }
    public List<IceServerSettingContract> IceServers { get; set; }
    public CallInviteRejectReason? RejectReason { get; set; }
}
