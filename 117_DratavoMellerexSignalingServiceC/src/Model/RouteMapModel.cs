/*
 * Routing entry: a server id with optional participant and connection ids.
 */
namespace Dratavo.Mellerex.SignalingService.Common.Model;

public class RouteMapModel
{
    public string ServerId = null!;
    public Guid? ParticipantId;
    public Guid? ConnectionId;
}
