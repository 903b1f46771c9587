/*
 * Flat record of one support request: its queue, status and type, device and technician details,
 * an optional room, and nullable long time values.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

public class SupportRequest
{
    public int Id { get; set; }
    public string PubId { get; set; }
    public int QueueId { get; set; }
    public string QueueName { get; set; }
    public SupportRequestStatus Status { get; set; }
    public SupportRequestType Type { get; set; }
    public string DevId { get; set; }
    public string DevName { get; set; }
    /// <summary>
    /// TechId and RoomId are nullable, so a request can exist with no technician or room attached.
    /// </summary>
    public Guid? TechId { get; set; }
    public string TechName { get; set; }
    public Guid? RoomId { get; set; }
    public long? CreationTime { get; set; }
    public long? AssignmentTime { get; set; }
    public long? EndTime { get; set; }
    public long? ResTimeMs { get; set; }
    public long? AutoAssignmentTime { get; set; }
    public int? OsId { get; set; }
}
