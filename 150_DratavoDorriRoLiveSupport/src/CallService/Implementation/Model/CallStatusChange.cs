/*
 * A record of a call's new status in its room, and the item type of
 * ICallContextService.CallStatusChanged. All three properties must be set when it is created.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;

[ExcludeFromCodeCoverage]
public record CallStatusChange
{
    public required Guid CallId { get; set; }
    public required CallStatus CallStatus { get; set; }
    public required Guid RoomId { get; set; }
}
