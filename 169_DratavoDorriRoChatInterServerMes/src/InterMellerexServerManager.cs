/*
 * Keeps the registry of known servers in a concurrent dictionary keyed by server id, which the
 * message client reads on every send. Each entry bundles the id, the type and the handler that
 * receives delivered messages.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.InterServerMessaging
{
    public class InterMellerexServerManager : IInterMellerexServerManager
    {
        private readonly ConcurrentDictionary<string, SignalingServerModel> servers = new ConcurrentDictionary<string, SignalingServerModel>();

        public void AddServer(string serverId, SignalingServerType serverType, IInterMellerexMessageHandler interMellerexMessageHandler)
        {
            // The indexer overwrites, so adding an id that already exists replaces its type and
            // handler instead of failing.
            this.servers[serverId] = new SignalingServerModel
            {
                ServerId = serverId,
                ServerType = serverType,
                InterMellerexMessageHandler = interMellerexMessageHandler
            };
        }

        public IEnumerable<SignalingServerModel> GetAllServers()
            => this.servers.Values;

        /// <summary>
        /// Returns null for an unknown id; a null id makes the lookup throw.
        /// </summary>
        public SignalingServerModel GetServer(string serverId)
        {
            SignalingServerModel server;
            if (!this.servers.TryGetValue(serverId, out server))
            {
                return null;
            }

            return server;
        }

        public void RemoveServer(string serverId)
        {
            SignalingServerModel server;
            // Removing an id that is not registered does nothing.
            this.servers.TryRemove(serverId, out server);
        }
    }

    public class SignalingServerModel
    {
        public string ServerId { get; set; }

        public SignalingServerType ServerType { get; set; }

        public IInterMellerexMessageHandler InterMellerexMessageHandler { get; set; }
    }
}
