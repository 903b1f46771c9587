/*
 * Resolves a service of a requested class type, addressed either by LocationServiceClientId or by
 * server type and server id.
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
