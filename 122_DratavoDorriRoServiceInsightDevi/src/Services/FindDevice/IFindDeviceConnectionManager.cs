/*
 * Tracks live connections per user: a connection is added with its principal, resolved to a user
 * Guid, then removed.
 */
using System.Security.Principal;
using Dratavo.Comm;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

public interface IFindDeviceConnectionManager
{
    void AddConnection(IConnection connection, IPrincipal user);
    void RemoveConnection(IConnection connection);
    Guid GetUserId(IConnection connection);
}
