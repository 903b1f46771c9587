using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

/// <summary>
/// Represents the data of a connection that left
/// </summary>
public class ConnectionLeftEntity
{
    /// <summary>
    /// The user id of the connection that left if they were authenticated, else null
    /// </summary>
    public Guid? UserId { set; get; }
    
    /// <summary>
    /// The id of the connection
    /// </summary>
    public Guid ConnectionId { set; get; }
    
    /// <summary>
    /// Flag specifying whether the connection was closed normally or due to an error
    /// </summary>
    public bool NormalClosure { set; get; }
    
    /// <summary>
    /// A task that can be awaited to wait for the client to reconnect,
    /// only persistent connections have the option to reconnect
    /// </summary>
    public Task<bool>? AwaitReconnectionTask { set; get; }
}
