/*
 * Contract for the registry of servers by id, pairing each server with its type and the handler
 * that receives its messages.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.InterServerMessaging
{
    public interface IInterMellerexServerManager
    {
        void AddServer(string serverId, SignalingServerType serverType, IInterMellerexMessageHandler interMellerexMessageHandler);

        IEnumerable<SignalingServerModel> GetAllServers();

        SignalingServerModel GetServer(string serverId);

        void RemoveServer(string serverId);
    }
}
