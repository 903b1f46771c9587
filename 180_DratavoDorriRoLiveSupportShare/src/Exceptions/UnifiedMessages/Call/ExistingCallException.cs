/*
 * Error payload with ErrorCode.ExistingCall describing a call already in place: its id, room,
 * participant statuses, type and mode, all set by the sender.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.Call;

using System;
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class ExistingCallException : ExceptionMessage
{
    public ExistingCallException(string details)
        : base(details, ErrorCode.ExistingCall)
    {
    }

    public Guid CallId { get; set; }

    public Guid RoomId { get; set; }

    /// <summary>
    /// Stays null unless the sender assigns it.
    /// </summary>
    public IEnumerable<CallParticipantStatus> Participants { get; set; }

    public CallType CallType { get; set; }

    public CallMode CallMode { get; set; }
}
