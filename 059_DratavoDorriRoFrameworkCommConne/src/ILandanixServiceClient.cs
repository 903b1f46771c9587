/*
 * Declares the client contract for a set of LANDANIX servers: listing them, querying each server's
 * connected device count, reading a system tick, sending rebalance commands, and raising events as
 * server connections come and go.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;
using Landanix.Contracts;

namespace Dratavo.DorriRo.Framework.CommConnections.LandanixClient
{
    public interface ILandanixServiceClient
    {
        IReadOnlyCollection<LandanixServerInfo> LandanixServers { get; }

        void QueueProfileChange(bool isGlobal, int profile = 0);
        uint GetSystemTick();
        void SendServerConnectionRebalanceCommand(int serverId, int devicesToDisconnect, Dictionary<string, string[]> balancePriority);
        /// <summary>
        /// LandanixServiceMonitor treats a null response as the server being offline.
        /// </summary>
        Task<GetConnectedDeviceCountResponse> GetConnectedDeviceCount(int serverId, int timeoutMilliseconds);
        Task ReconnectDeviceToChatService(string deviceId);
        void Start();
        void Stop();
        bool UpdateServerList();
        
        event System.EventHandler<(int ServerId, ICommConnection Conn)> OnServerConnected;

        event System.EventHandler<int> OnServerDisconnected;
    }
}
