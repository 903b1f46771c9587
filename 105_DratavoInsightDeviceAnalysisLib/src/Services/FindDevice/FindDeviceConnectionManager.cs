/*
 * Maps each open find-device connection to its user in a concurrent dictionary, so a connection
 * can be traced to a user id.
 */
using System.Collections.Concurrent;
using System.Security.Principal;
using Dratavo.Comm;
using Dratavo.HelpDesk.Framework.Security.Extensions;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services.FindDevice;

public class FindDeviceConnectionManager : IFindDeviceConnectionManager
{
    /// <summary>
    /// If the same connection is added again, TryAdd keeps the first user.
    /// </summary>
    public void AddConnection(IConnection connection, IPrincipal user)
    {
        _connections.TryAdd(connection, user);
    }

    public void RemoveConnection(IConnection connection)
    {
        _connections.TryRemove(connection, out _);
    }

    /// <summary>
    /// Returns Guid.Empty for an unknown connection or one with no identity. Otherwise it parses
    /// the UserId claim, and the Guid constructor throws if that text is not a GUID.
    /// </summary>
    public Guid GetUserId(IConnection connection)
    {
        if (!_connections.TryGetValue(connection, out var user) || user.Identity == null)
        {
            return Guid.Empty;
        }

        return new Guid(user.Identity.GetClaimValue("UserId"));
    }

    private readonly ConcurrentDictionary<IConnection, IPrincipal> _connections = new();
}
