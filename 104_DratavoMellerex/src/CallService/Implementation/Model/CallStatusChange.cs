/*
 * Describes a call's new status and its room; all three required members must be set at creation.
 */
using Dratavo.Mellerex.Share.Model.Entities;

namespace Dratavo.Mellerex.CallService.Implementation.Model;

public record CallStatusChange
{
    public required Guid CallId { get; set; }

    public required CallStatus CallStatus { get; set; }

    public required Guid RoomId { get; set; }
}
