/*
 * Holds one call's state: identity, room, status, type, optional start, end and established times,
 * and its participants, which stay null until assigned.
 */
using Dratavo.Mellerex.Share.Model.Entities;

namespace Dratavo.Mellerex.CallService.Implementation.Model;

public class CallContextModel
{
    public Guid CallId { get; set; }
    public CallStatus CallStatus { get; set; }
    public CallType CallType { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public DateTime? EstablishedTime { get; set; }
    public Guid RoomId { get; set; }

    public IEnumerable<CallParticipant> Participants { get; set; }

}
