// Stand-in for the maker's remote-control protocol library (Dratavo.RemoteControl.Channel.WebSocket): the host that takes a viewer's session requests over Dratavo.Comm's WebSocketConnection. No device end exists here, so each request is answered "NoDevice".
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.MobiControl.Messages;
using Dratavo.RemoteControl.Server;
using Dratavo.RemoteControl.Server.Core;
using Dratavo.RemoteControl.Server.Interfaces;

namespace Dratavo.RemoteControl.Channel.WebSocket
{
    /// <summary>
    /// A host: a session request (a JSON text {"deviceId", "ticketId", "token"}) opens a session
    /// channel, tells the session listeners, and is answered with the session's state.
    /// </summary>
    public class WebSocketChannelHost : IChannelHost, IProtocolHandler
    {
        private readonly ConcurrentDictionary<IConnection, (Session Session, int Channel)> _sessions = new();
        private int _lastChannel;

        public WebSocketChannelHost(MessageRouter router, object tokenGenerator, object tracerManager)
        {
            Router = router;
        }

        public MessageRouter Router { get; }

        public string ServerAddress { get; set; }

        private SessionManager Manager => (SessionManager)Router.SessionManager;

        public void OnConnected(IConnection connection)
        {
        }

        public void OnClosed(IConnection connection)
        {
            if (_sessions.TryRemove(connection, out var open) && open.Session.HasChannel(open.Channel))
            {
                Manager.Terminated(open.Session, open.Channel).GetAwaiter().GetResult();
            }
        }

        public bool Process(IConnection connection, Stream stream)
        {
            using var request = JsonDocument.Parse(stream);
            string Read(string name) => request.RootElement.TryGetProperty(name, out var value) ? value.GetString() : null;

            var session = new Session { DeviceId = Read("deviceId") };
            int channel = Interlocked.Increment(ref _lastChannel);
            session.AddChannel(channel, new ClientContext { OAuthToken = Read("token"), TicketId = Read("ticketId"), DisplayName = UserRepository.GetUser(connection)?.Identity?.Name });
            _sessions[connection] = (session, channel);
            Manager.Connected(session, channel).GetAwaiter().GetResult();

            string reply = session.HasChannel(channel)
                ? SessionReplies.NoDevice.Replace("}", $",\"deviceId\":{JsonSerializer.Serialize(session.DeviceId)},\"channel\":{channel}}}")
                : "{\"type\":\"session\",\"status\":\"Closed\"}";
            connection.Send(Encoding.UTF8.GetBytes(reply));
            return true;
        }
    }
}
