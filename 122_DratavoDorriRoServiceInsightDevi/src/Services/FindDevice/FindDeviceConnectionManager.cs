/*
 * Keeps a thread-safe map from each open connection to the principal that opened it, so a user id
 * can later be found from the connection alone.
 */
using System.Collections.Concurrent;
using System.Security.Principal;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.Security.Extensions;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

/// <summary>
/// <see cref="IFindDeviceConnectionManager"/>
/// </summary>
public class FindDeviceConnectionManager : IFindDeviceConnectionManager
{
    private readonly ConcurrentDictionary<IConnection, IPrincipal> connections = new ConcurrentDictionary<IConnection, IPrincipal>();

    public void AddConnection(IConnection connection, IPrincipal user)
    {
        // TryAdd leaves an existing entry untouched, so adding the same connection twice keeps the
        // first principal.
        this.connections.TryAdd(connection, user);
    }

    public void RemoveConnection(IConnection connection)
    {
        this.connections.TryRemove(connection, out IPrincipal _);
    }

    public Guid GetUserId(IConnection connection)
    {
        var userId = Guid.Empty;

        // An unknown connection, or a principal with no identity, yields Guid.Empty; otherwise the
        // UserId claim value is parsed as a Guid.
        if (this.connections.TryGetValue(connection, out var principal))
        {
            if (principal.Identity != null)
            {
                userId = new Guid(principal.Identity.GetClaimValue("UserId", false));
            }
        }

        return userId;
    }
}
