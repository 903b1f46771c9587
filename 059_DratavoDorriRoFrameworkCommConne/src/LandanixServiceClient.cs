/*
 * Keeps secure Comm connections to a list of LANDANIX servers read from a SQL stored procedure,
 * and sends profile-change notices, rebalance commands, device-count queries and chat reconnects
 * to them. Start must run first: it loads the server list, configures and starts the connection
 * manager, hooks its connect and disconnect events, then adds each server. On connect, a command
 * channel is registered through a token exchange and stored by server id; on disconnect it is
 * removed, and the optional Mellerex channel follows the same lifecycle. Queued profile changes
 * pass through a subject that batches them in 60-second windows before they go out to every stored
 * channel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Tracing;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Landanix.Contracts;

namespace Dratavo.DorriRo.Framework.CommConnections.LandanixClient;

public class LandanixServiceClient : ILandanixServiceClient
{
    private readonly ServerConnectionManager _connectionManager;
    private readonly IMellerexServerIdProvider _mellerexServerIdProvider;
    private readonly IInterMellerexServerManager _mellerexServerManager;
    private readonly IReadOnlyHostProvider _hostProvider;
    private readonly Subject<int?> _profileUpdates;

    private static readonly ILog Log = LogManager.GetLogger(typeof(LandanixServiceClient));

    /// <summary>
    /// Taken once at construction and sent in every RegisterClient call; the unchecked cast keeps
    /// negative tick counts, so -1 becomes 4294967295.
    /// </summary>
    private readonly uint _systemTick = unchecked((uint)Environment.TickCount);

    /// <summary>
    /// Holds only servers whose registration token was validated; the event handlers write it and
    /// the public methods read it, keyed by server id.
    /// </summary>
    private readonly ConcurrentDictionary<int, IXASServerCommands> _landanixClients = new();
    /// <summary>
    /// Replaced as a whole list, never changed in place, so LandanixServers callers see either the
    /// old list or the new one.
    /// </summary>
    private List<LandanixServerInfo> _landanixServers = [];
    private readonly string _connectionString;
    public event EventHandler<(int ServerId, ICommConnection Conn)>? OnServerConnected;
    public event EventHandler<int>? OnServerDisconnected;

    public IReadOnlyCollection<LandanixServerInfo> LandanixServers => _landanixServers;

    public LandanixServiceClient(ICommServer commServer, IReadOnlyHostProvider hostProvider, IConfigurationManager configurationMgr, 
        IMellerexServerIdProvider mellerexServerIdProvider, IInterMellerexServerManager interMellerexServerManager, Subject<int?> profileUpdates)
    {
        _hostProvider = hostProvider ?? throw new ArgumentNullException(nameof(hostProvider));
        // The comm server's Server object must be a CommEnvironment; otherwise the cast throws
        // InvalidCastException.
        _connectionManager = commServer != null ? new ServerConnectionManager((CommEnvironment)commServer.Server) : throw new ArgumentNullException(nameof(commServer));
        _mellerexServerIdProvider = mellerexServerIdProvider ?? throw new ArgumentNullException(nameof(mellerexServerIdProvider));
        _mellerexServerManager = interMellerexServerManager ?? throw new ArgumentNullException(nameof(interMellerexServerManager));
        _profileUpdates = profileUpdates ?? throw new ArgumentNullException(nameof(profileUpdates));

        // For example, profiles 5, 5 and 7 queued within one window arrive as one list [5, 5, 7];
        // windows with nothing queued are dropped by the Where.
        _profileUpdates
            .Buffer(TimeSpan.FromSeconds(60))
            .Where(buffer => buffer.Any())
            // Merge repeated messages, distinct by profileId
            .Subscribe(NotifyProfileChanged);

        // ArgumentNullException is thrown both when configurationMgr is null and when the lookup
        // returns no connection string.
        _connectionString = configurationMgr?.GetConnectionString("InsightDwDatabaseConnection")
                            ?? throw new ArgumentNullException(nameof(configurationMgr));

        // Sends the Comm library's own log output into this class's log4net logger.
        Dratavo.Comm.Log.LogWriter = new CommLogger();
    }

    /// <summary>
    /// Maps Comm log levels to log4net levels; a level missing from the map is ignored, and the
    /// time and stacktrace arguments are not used.
    /// </summary>
    private class CommLogger : Dratavo.Comm.Log.ILogWriter
    {
        private readonly Dictionary<Dratavo.Comm.Log.LogType, Action<object>> _logMethodMap = new()
        {
            {
                Dratavo.Comm.Log.LogType.Debug,
                o => Log.Debug(o)
            },
            {
                Dratavo.Comm.Log.LogType.Error,
                o => Log.Error(o)
            },
            {
                Dratavo.Comm.Log.LogType.Fatal,
                o => Log.Fatal(o)
            },
            {
                Dratavo.Comm.Log.LogType.Information,
                o => Log.Info(o)
            },
            {
                Dratavo.Comm.Log.LogType.Warning,
                o => Log.Warn(o)
            },
        };

        public void WriteLogEntry(Dratavo.Comm.Log.LogType type, string message, DateTime time, string stacktrace = null)
        {
            if (_logMethodMap.TryGetValue(type, out Action<object> logMethod))
            {
                logMethod(message);
            }
        }
    }

    /// <summary>
    /// The server list is loaded before AddServers runs so that it has entries to add, and it also
    /// becomes the baseline that UpdateServerList compares against.
    /// </summary>
    public void Start()
    {
        Log.TraceBegin();

        _landanixServers = GetLandanixServerInfos().ToList();
        StartCommunicationServer();
        AddServers(_landanixServers);

        Log.TraceEnd();
    }

    /// <summary>
    /// Unhooks the handlers that StartCommunicationServer attached.
    /// </summary>
    public void Stop()
    {
        _connectionManager.Stop();
        _connectionManager.OnConnected -= OnServerConnectedHandler;
        _connectionManager.OnDisconnected -= OnServerDisconnectedHandler;
    }

    /// <summary>
    /// A global change is sent as null, which NotifyProfileChanged treats as a refresh of all
    /// profiles; the profile argument is ignored in that case.
    /// </summary>
    public void QueueProfileChange(bool isGlobal, int profile = 0)
    {
        _profileUpdates.OnNext(isGlobal ? null : profile);
    }

    public uint GetSystemTick()
    {
        return _systemTick;
    }

    /// <summary>
    /// Does nothing when the server has no registered client.
    /// </summary>
    public void SendServerConnectionRebalanceCommand(int serverId, 
        int devicesToDisconnect, 
        Dictionary<string, string[]> balancePriority)
    {
        GetLandanixClient(serverId)?.RunDeviceConnectionRebalancing(
            devicesToDisconnect,
            balancePriority);
    }

    /// <summary>
    /// Returns null when the server is not connected, has no registered client, or does not answer
    /// within the timeout.
    /// </summary>
    public async Task<GetConnectedDeviceCountResponse?> GetConnectedDeviceCount(int serverId, int timeoutMilliseconds)
    {
        if (!_connectionManager.IsConnected(serverId))
        {
            return null;
        }

        var api = GetLandanixClient(serverId);
        if (api == null)
        {
            return null;
        }

        var countTask = api.GetConnectedDeviceCount();
        // If the delay finishes first, the count task is left unawaited and null is returned; if
        // the count task faults first, the await below rethrows its exception.
        if (await Task.WhenAny(countTask, Task.Delay(timeoutMilliseconds)) != countTask)
        {
            return null;
        }

        return await countTask;
    }

    private IXASServerCommands? GetLandanixClient(int serverId)
    {
        return !_landanixClients.TryGetValue(serverId, out IXASServerCommands client) ? null : client;
    }

    /// <summary>
    /// Diffs a fresh database read against the current list, matching on both Id and Address.
    /// Example: current [1/a, 2/b] and new [1/a, 2/c, 3/d]: 1/a matches and is taken out of
    /// newServers, 2/b has no match and is removed, then 2/c and 3/d are added, so the result is
    /// [1/a, 2/c, 3/d] and true.
    /// </summary>
    public bool UpdateServerList()
    {
        var newServers = GetLandanixServerInfos().ToList();
        // This copy is taken before matches are removed from newServers, so it keeps the full
        // current list that becomes _landanixServers.
        var updatedServers = new List<LandanixServerInfo>(newServers);
        var changed = false;

        foreach (LandanixServerInfo server in _landanixServers)
        {
            // A changed address for the same id counts as no match, so that server is removed here
            // and added again below.
            var index = newServers.FindIndex(s => s.Id == server.Id && s.Address == server.Address);

            if (index < 0) // Server removed from list.
            {
                changed = true;
                _connectionManager.RemoveServer(server.Id);
                Log.Info($"LandanixServiceClient: Remove server {server.Id}/{server.Address}");
            }
            else
            {
                // Taking out matched entries leaves newServers holding only servers that need to
                // be added.
                newServers.RemoveAt(index);
            }
        }

        if (newServers.Count > 0)
        {
            changed = true;
            AddServers(newServers);
        }

        // Returns false and keeps the current list when every old server matched and no new ones
        // appeared.
        if (!changed)
        {
            return false;
        }

        _landanixServers = updatedServers;
        return true;
    }

    /// <summary>
    /// Runs once per non-empty 60-second window, on a copy of the registered clients taken at the
    /// time it is called.
    /// </summary>
    private void NotifyProfileChanged(IList<int?> profiles)
    {
        List<IXASServerCommands> landanixClients = _landanixClients.Values.ToList();
        // A single null anywhere in the window wins: each client gets one global notice and the
        // specific ids are not sent.
        if (profiles.Any(id => !id.HasValue))
        {
            // A null profile ID requests a global refresh
            foreach (IXASServerCommands landanixClient in landanixClients)
            {
                landanixClient.NotifyProfileChanged(null);
            }
        }
        else
        {
            // Distinct collapses repeats, so [5, 5, 7] sends 5 and then 7 to every client.
            foreach (int? profileId in profiles.Distinct())
            {
                foreach (IXASServerCommands landanixClient in landanixClients)
                {
                    landanixClient.NotifyProfileChanged(profileId);
                }
            }
        }
    }

    /// <summary>
    /// An iterator, so the query runs only when it is enumerated and the connection is disposed
    /// when enumeration ends; callers copy it with ToList right away.
    /// </summary>
    private IEnumerable<LandanixServerInfo> GetLandanixServerInfos()
    {
        using var connection = new SqlConnection(_connectionString);
        connection.Open();
        using var cmd = new SqlCommand("xds_GetAllLandanix", connection);
        cmd.CommandType = System.Data.CommandType.StoredProcedure;

        using SqlDataReader reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            object devicePercentage = reader["DevicePercentage"];

            // The casts require LandanixId to come back as a byte and Fqdn as a string, or they
            // throw InvalidCastException; a DBNull percentage becomes null.
            yield return new LandanixServerInfo(
                (byte)reader["LandanixId"],
                (string)reader["Fqdn"],
                devicePercentage == DBNull.Value ? null : (float?)devicePercentage);
        }
    }

    /// <summary>
    /// Returns null when the stored procedure gives no row, a DBNull, or raises a SqlException;
    /// other exceptions, such as a failed short cast, still propagate.
    /// </summary>
    private async Task<int?> TryGetClientByDeviceId(string deviceId)
    {
        try
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var cmd = new SqlCommand("xds_GetLandanix", connection);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@McDeviceId", deviceId);
            object result = await cmd.ExecuteScalarAsync();
            if (result != null && result != DBNull.Value)
            {
                short mellerexId = (short)result;
                return mellerexId;
            }
        }
        catch (Microsoft.Data.SqlClient.SqlException) { }

        return null;
    }

    /// <summary>
    /// Each of the two failure paths is logged before returning null.
    /// </summary>
    private async Task<IXASServerCommands?> TryGetLandanixClientByDeviceId(string deviceId)
    {
        int? serverId = await TryGetClientByDeviceId(deviceId);

        if (serverId == null)
        {
            Log.Error("TryGetClientByDeviceId(): failed to find device " + deviceId);
            return null;
        }

        IXASServerCommands? client = GetLandanixClient(serverId.Value);

        if (client == null)
        {
            Log.Error($"TryGetClientByDeviceId(): failed to find LANDANIX client {serverId.Value}");
            return null;
        }

        return client;
    }

    public async Task ReconnectDeviceToChatService(string deviceId)
    {
        IXASServerCommands? client = await TryGetLandanixClientByDeviceId(deviceId);

        if (client == null)
        {
            // The chat reconnect throws when the device has no LANDANIX id in the database or when that
            // LANDANIX is not currently registered.
            throw new DeviceMissingException(deviceId);
        }

        client.ReconnectDeviceToChatService(deviceId);
    }

    /// <summary>
    /// An address such as host:1234 connects to host on port 1234, and a bare host uses port 5493;
    /// the full address string is always passed as the second argument.
    /// </summary>
    private void AddServers(IEnumerable<LandanixServerInfo> servers)
    {
        const int DefaultPort = 5493;

        foreach (LandanixServerInfo server in servers)
        {
            Log.Info($"LandanixServiceClient: Add server {server.Id}/{server.Address}");

            var port = DefaultPort;
            if (server.Address.Contains(":"))
            {
                var parts = server.Address.Split(':'); // Cater for destinations such as 203.0.113.1:1234 
                // int.Parse throws FormatException if the part after the colon is not a number.
                _connectionManager.AddServer(server.Id, server.Address, parts[0], int.Parse(parts[1]));
            }
            else
            {
                _connectionManager.AddServer(server.Id, server.Address, server.Address, port);
            }
        }
    }

    /// <summary>
    /// Forces SSL-only connections with a 60-second pulse, sets the delay-increment limit to 3, and
    /// then starts the manager and hooks its events.
    /// </summary>
    private void StartCommunicationServer()
    {
        _connectionManager.SecureConnectionOnly = true;

        //setting PulseInterval 60s to early detect problem in connection
        _connectionManager.Protocol.PulseInterval = 60;

        //SSL to be enabled
        _connectionManager.Environment.Configuration.Ssl = true;

        //delay increment 3 times before dropping the connection
        _connectionManager.DelayMaxIncrementTimes = 3;

        _connectionManager.Start();
        _connectionManager.OnConnected += OnServerConnectedHandler;
        _connectionManager.OnDisconnected += OnServerDisconnectedHandler;
    }

    /// <summary>
    /// Because this is async void, every exception is caught and logged here rather than reaching
    /// the connection manager.
    /// </summary>
    private async void OnServerConnectedHandler(object sender, ICommConnection connection)
    {
        try
        {
            Log.Info("DorriRo Comm with Host " + _hostProvider.CurrentHost.Host + " connected to LANDANIX :" + connection.DataLink.RemoteEndPointAsString);
            LandanixCommClientEvents.ClientConnected(connection.DataLink.RemoteEndPointAsString);
            // The server id is found from the connection's data link, so it matches the id passed
            // to AddServer.
            var serverId = _connectionManager.GetServerIdByConnection(connection.DataLink);
            IXASServerCommands landanixClient = connection.CreateChannel<IXASServerCommands>();

            string token = CommConnectionsHelper.GenerateToken(_hostProvider.CurrentHost.HostPublicId);
            // The host's public id and the startup tick are sent with a token built from that id;
            // the reply token is then checked against Guid.Empty.
            string response = await landanixClient.RegisterClient(_hostProvider.CurrentHost.HostPublicId.ToString(), _systemTick, token);
            if(!CommConnectionsHelper.ValidateToken(Guid.Empty, response))
            {
                Log.Error("Failed to validate LANDANIX response token");
                // A rejected server is disconnected and never stored, so it receives no commands
                // or profile notices.
                connection.Disconnect();
                return;
            }
            CommConnectionContext.Add(connection).Validate();

            // A client is stored only after registration succeeds, so GetLandanixClient returns null
            // for servers that are connected but not yet registered or that were rejected.
            _landanixClients[serverId] = landanixClient;
            // The live view notice is sent only to a client that is stored and registered.
            _landanixClients[serverId].OnConnectNotifyLiveViewService();
            // Mellerex registration is optional and happens only when this LANDANIX id maps to a Mellerex
            // server id.
            if (_mellerexServerIdProvider.TryGetMellerexServerIdByLandanixId(serverId, out string serverGuid))
            {
                IInterMellerexMessageHandler? mellerexClient = connection.CreateChannel<IInterMellerexMessageHandler>();
                Log.InfoFormat("Connected to Mellerex server: {0}", serverGuid);
                _mellerexServerManager.AddServer(serverGuid, SignalingServerType.LANDANIX, mellerexClient);
            }
            // Subscribers are raised only after the client and any Mellerex channel are in place.
            OnServerConnected?.Invoke(sender, (serverId, connection));
        }
        catch (Exception e)
        {
            Log.ErrorFormat("Error on OnConnected {0}", e);
        }
    }

    /// <summary>
    /// Undoes the connect handler's work and raises OnServerDisconnected, logging any exception
    /// instead of letting it escape.
    /// </summary>
    private void OnServerDisconnectedHandler(object sender, ICommConnection connection)
    {
        try
        {
            Log.Info("DorriRo COMM disconnected from LANDANIX : " + connection.DataLink.RemoteEndPointAsString);
            LandanixCommClientEvents.ClientDisconnected(connection.DataLink.RemoteEndPointAsString);
            var serverId = _connectionManager.GetServerIdByConnection(connection.DataLink);

            // TryRemove does nothing for servers that connected but were never stored, such as
            // ones whose token was rejected.
            _landanixClients.TryRemove(serverId, out _);
            // Uses the same id mapping as the connect handler, so the Mellerex server added there
            // is removed here.
            if (_mellerexServerIdProvider.TryGetMellerexServerIdByLandanixId(serverId, out string guid))
            {
                _mellerexServerManager.RemoveServer(guid);
            }
            OnServerDisconnected?.Invoke(sender, serverId);
        }
        catch (Exception e)
        {
            Log.ErrorFormat("Error on Disconnected {0}", e);
        }
    }
}
