/*
 * Routing entry that links a server identifier to an optional participant and connection.
 */
namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

public class RouteMapModel
{
    public string ServerId;
    public Guid? ParticipantId;
    public Guid? ConnectionId;
}
