/*
 * Resolves a service of the requested type, either for a location service client id or for a
 * server given by its type and numeric id.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm;

public interface IServerChannelManager
{
    TService GetService<TService>(LocationServiceClientId clientId)
        where TService : class;

    TService GetService<TService>(ServerType serverType, int serverId)
        where TService : class;
}
