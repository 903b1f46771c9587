// Stand-in for the maker's remote-control protocol library (Dratavo.RemoteControl.Server / .Core): the server that runs hosts and the session bookkeeping of a host. No device end exists here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.RemoteControl.Server.Interfaces;
using Dratavo.RemoteControl.Server.Messages;

namespace Dratavo.RemoteControl.Server
{
    /// <summary>What a viewer's channel carries: its token and the ticket it works on.</summary>
    public class ClientContext : INotifyPropertyChanged
    {
        private string _ticketId;

        public event PropertyChangedEventHandler PropertyChanged;

        public string OAuthToken { get; set; }

        public string DisplayName { get; set; }

        public string ExternalTicketId { get; set; }

        public bool CanAddAttachment { get; set; }

        public string TicketId
        {
            get => _ticketId;
            set
            {
                _ticketId = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TicketId)));
            }
        }
    }

    /// <summary>Runs the hosts of the device-server connections.</summary>
    public class RemoteControlServer
    {
        private readonly List<IChannelHost> _hosts = new List<IChannelHost>();

        public void Start(IReadOnlyCollection<IChannelHost> hosts)
        {
            lock (_hosts)
            {
                _hosts.AddRange(hosts.Except(_hosts));
            }
        }

        public void Stop(IChannelHost host)
        {
            lock (_hosts)
            {
                _hosts.Remove(host);
            }
        }

        public void Stop()
        {
            lock (_hosts)
            {
                _hosts.Clear();
            }
        }

        public IEnumerable<IChannelHost> GetAllHosts()
        {
            lock (_hosts)
            {
                return _hosts.ToList();
            }
        }
    }
}

namespace Dratavo.RemoteControl.Server.Core
{
    /// <summary>The signed-in user of each open connection.</summary>
    public static class UserRepository
    {
        private static readonly ConcurrentDictionary<IConnection, IPrincipal> Users = new ConcurrentDictionary<IConnection, IPrincipal>();

        public static void AddUser(IConnection connection, IPrincipal principal) => Users[connection] = principal;

        public static void RemoveUser(IConnection connection) => Users.TryRemove(connection, out _);

        public static IPrincipal GetUser(IConnection connection) => Users.TryGetValue(connection, out var principal) ? principal : null;
    }

    public class SessionManagerProperties
    {
        public SessionManagerProperties(int connectionId, Guid hostPublicId)
        {
            ConnectionId = connectionId;
            HostPublicId = hostPublicId;
        }

        public int ConnectionId { get; }

        public Guid HostPublicId { get; }
    }

    /// <summary>Routes a host's viewer requests to its session manager.</summary>
    public class MessageRouter
    {
        /// <param name="dependencies">The service's REST config, data providers and clients, kept for the device end that this stand-in lacks.</param>
        public MessageRouter(object restApiConfig, object rcSessionDataProvider, SessionManagerProperties properties, params object[] dependencies)
        {
            Properties = properties;
            SessionManager = new SessionManager();
        }

        public SessionManagerProperties Properties { get; }

        public ISessionManager SessionManager { get; }

        public string ProxyPath { get; private set; }

        public void StartProxyService(string path, int port) => ProxyPath = path;
    }

    /// <summary>Keeps the sessions a host has opened and tells the listeners.</summary>
    internal class SessionManager : ISessionManager
    {
        private readonly List<ISessionListener> _listeners = new List<ISessionListener>();

        public RemoteControlSettings Settings { get; private set; }

        public Action UpdateConfigSettings { get; private set; }

        public void AddSessionListener(ISessionListener listener) => _listeners.Add(listener);

        public void SetConfigSettings(RemoteControlSettings settings) => Settings = settings;

        public void SetUpdateConfigSettings(Action update) => UpdateConfigSettings = update;

        public async Task Connected(ISession session, int channelId)
        {
            foreach (var listener in _listeners)
            {
                await listener.SessionConnected(session, channelId);
            }
        }

        public async Task Terminated(ISession session, int channelId)
        {
            foreach (var listener in _listeners)
            {
                await listener.SessionTerminated(session, channelId);
            }
        }
    }

    /// <summary>A session a viewer asked for; its channels are the viewers.</summary>
    internal class Session : ISession
    {
        private readonly ConcurrentDictionary<int, ClientContext> _channels = new ConcurrentDictionary<int, ClientContext>();

        public string DeviceId { get; set; }

        public string ValraNixDeviceId { get; set; }

        public void AddChannel(int channelId, ClientContext context) => _channels[channelId] = context;

        public bool HasChannel(int channelId) => _channels.ContainsKey(channelId);

        public ClientContext GetClientContext(int channelId) => _channels.TryGetValue(channelId, out var context) ? context : null;

        public void RemoveChannel(int channelId) => _channels.TryRemove(channelId, out _);
    }
}
