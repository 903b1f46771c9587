using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;

namespace Dratavo.DorriRo.VideoAgent.Comm.Client;

/// <summary>
/// Context class to hold information about XDS connections
/// </summary>
/// <param name="commServerId">The unique ID of the XDS server</param>
/// <param name="commConnection">The connection for communication with the XDS server</param>
/// <param name="channel">The proxy channel contract for XVA client</param>
public sealed class XdsConnectionContext(
    int commServerId,
    ICommConnection commConnection,
    IXvaClientChannel channel)
{
    /// <summary>
    /// Gets or sets the unique ID of the XDS server
    /// </summary>
    public int CommServerId { get; set; } = commServerId;

    /// <summary>
    /// Gets or sets the connection for communication with the XDS server
    /// </summary>
    public ICommConnection CommConnection { get; set; } = commConnection;

    /// <summary>
    /// Gets or sets the proxy channel contract for XVA client
    /// </summary>
    public IXvaClientChannel Channel { get; set; } = channel;
}
