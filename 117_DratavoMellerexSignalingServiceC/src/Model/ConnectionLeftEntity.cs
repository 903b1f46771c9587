/*
 * Data about a departed connection: an optional user, the closure kind, and an optional task
 * awaiting reconnection.
 */
using Dratavo.Mellerex.SignalingService.Common.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Common.Model;

public class ConnectionLeftEntity
{
    public Guid? UserId { get; set; }
    public Guid ConnectionId { get; set; }
    public bool NormalClosure { get; set; }
    public Task<bool>? AwaitReconnectionTask { get; set; }
}
