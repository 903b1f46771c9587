using System.Collections.Generic;
using System.Net.WebSockets;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Messaging;

namespace Dratavo.DorriRo.Service.RemoteControl.Providers
{
    /// <summary>
    /// Hosts remote control for each device-server connection and takes the viewers' WebSockets.
    /// </summary>
    public interface IRemoteControlServerService
    {
        void Start();

        void Stop();

        Task InitializeWebSocketConnection(int mcConnectionId, WebSocket webSocket, IPrincipal principal);

        ResponseStatus AddOrUpdateRemoteControlHost(int mcConnectionId);

        ResponseStatus DeleteRemoteControlHost(int mcConnectionId);

        IEnumerable<string> GetAllHostAddresses();
    }
}
