/*
 * Client side of XDS-to-XDS links: start and stop, a registry of command proxies keyed by server
 * GUID, and lookups by numeric ID or across all.
 */
namespace Dratavo.DorriRo.Framework.CommConnections.XdsToXds
{
    public interface IXdsServiceClient
    {
        void Start();

        void Stop();

        void AddXdsCommandInterface(Guid serverId, IXdsServerCommands xdsCommandInterface);

        void RemoveXdsCommandInterface(Guid serverId);

        IXdsServerCommands GetXdsServer(int serverId);

        IEnumerable<IXdsServerCommands> GetAllXdsServers();
    }
}
