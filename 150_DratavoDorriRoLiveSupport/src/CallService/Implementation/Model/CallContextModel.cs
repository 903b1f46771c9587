/*
 * An in-memory snapshot of one call, holding its status, type, room, timestamps and participants.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;

[ExcludeFromCodeCoverage]
public class CallContextModel
{
    public Guid CallId { get; set; }
    public CallStatus CallStatus { get; set; }
    public CallType CallType { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    /// <summary>
    /// GetCallEstablishedTime converts this value to Unix milliseconds.
    /// </summary>
    public DateTime? EstablishedTime { get; set; }
    public Guid RoomId { get; set; }
    /// <summary>
    /// This starts as null with the warning suppressed, so it must be assigned before anything
    /// enumerates it.
    /// </summary>
    public IEnumerable<CallParticipant> Participants { get; set; } = null!;
}
