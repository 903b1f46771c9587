/*
 * Tracks whether a set of hosts accept Comm connections, keeping one row per host in a DataTable.
 * Start resets any earlier run and gives each host with a positive port a 1-based index. It then
 * builds a listener Server and a ServerConnectionManager, registers each host with the manager
 * under its index, and starts both. The manager's connect and disconnect events map a data link
 * back to that index. They update row index-1 and raise OnChanged with the index. Stop halts both
 * objects and unregisters the hosts, and Dispose stops and then disposes them.
 */
using System.Data;
using log4net;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DeploymentServer;
using ServerConnectionManager = Dratavo.MobiControl.DeploymentServer.ServerConnectionManager;

namespace Dratavo.DorriRo.Utility.Admin.Experimental.CommConnectionTest;

public class CommClient : IDisposable
{
    private readonly ILog log = LogManager.GetLogger(typeof(CommClient));

    /// <summary>
    /// Key is the 1-based index that also serves as the manager's server id and the Id column.
    /// Because rows are added in key order and cleared together with this map, key n always sits at
    /// row n-1.
    /// </summary>
    private readonly Dictionary<int, HostModel> hostsHash = new();

    /// <summary>
    /// Both stay null until Start finds at least one usable host. When started is true, both are
    /// set.
    /// </summary>
    private Server? oldServer;
    private ServerConnectionManager? oldConnectionManager;
    private bool started;

    public DataTable Connections { get; private set; }
    /// <summary>
    /// Raised with the host index after that host's row has changed.
    /// </summary>
    public event EventHandler<int>? OnChanged;

    public CommClient()
    {
        Connections = CreateConnectionsDataTable();
    }

    private static DataTable CreateConnectionsDataTable()
    {
        // IsSecure is never set when a row is added, so it stays DBNull until the first connect
        // event for that host.
        return new DataTable
        {
            Columns =
            {
                new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "Id", ReadOnly = true, Unique = true },
                new DataColumn { DataType = Type.GetType("System.String"), ColumnName = "Type", ReadOnly = false, Unique = false },
                new DataColumn { DataType = Type.GetType("System.String"), ColumnName = "PublicId", ReadOnly = false, Unique = false },
                new DataColumn { DataType = Type.GetType("System.String"), ColumnName = "Host", ReadOnly = false, Unique = false },
                new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "Port", ReadOnly = false, Unique = false },
                new DataColumn { DataType = Type.GetType("System.Boolean"), ColumnName = "Connected", ReadOnly = false, Unique = false },
                new DataColumn { DataType = Type.GetType("System.Boolean"), ColumnName = "IsSecure", ReadOnly = false, Unique = false },
            },
        };
    }

    private static Server CreateOldServer()
    {
        var server = new Server(false)
        {
            Protocol =
            {
                DebugLevel = ProtocolDebugLevel.DebugAll,
                PulseInterval = 240,
            },
        };
        server.Protocol.Queue.Metrics.Enabled = false;
        server.Protocol.Queue.MinThreads = 0;
        server.Protocol.Queue.MaxThreads = 100;
        server.Protocol.Queue.MaxBurstThreads = 0;
        // SSL is enabled, but clients are not asked for a certificate.
        server.Configuration.Ssl = true;
        server.Configuration.RequireClientCertificate = false;

        return server;
    }

    private ServerConnectionManager CreateOldConnectionManager()
    {
        // Binds to the server already held in oldServer, so CreateOldServer must run first. The
        // manager's pulse interval is 60 seconds, while the server uses 240.
        var connectionManager = new ServerConnectionManager(oldServer!)
        {
            Environment = { Configuration = { Ssl = true } },
            SecureConnectionOnly = false,
            Protocol = { PulseInterval = 1 * 60 },
            DelayMaxIncrementTimes = 3,
        };
        // These handlers are detached again in Stop.
        connectionManager.OnConnected += CommConnected;
        connectionManager.OnDisconnected += CommDisconnected;

        return connectionManager;
    }

    public bool Start(IEnumerable<HostModel> hosts)
    {
        ArgumentNullException.ThrowIfNull(hosts, nameof(hosts));

        //Silently stop any ongoing connections
        if (started || oldServer != null || oldConnectionManager != null)
        {
            // The earlier instances are disposed directly, so a repeated Start begins with no old
            // server or manager.
            oldServer?.Dispose();
            oldConnectionManager?.Dispose();
            oldServer = null;
            oldConnectionManager = null;
            started = false;
        }
        // Clearing both together restarts index numbering at 1 and keeps indices aligned with row
        // positions.
        hostsHash.Clear();
        Connections.Clear();

        foreach (var host in hosts)
        {
            // For example, hosts with ports 5494, 0 and 5494 get indices 1 and 2, and the middle
            // host never appears in the table.
            if (host.CommPort > 0) //Skip invalid/corrupted entries
            {
                AddHostToList(host);
            }
        }

        if (hostsHash.Count <= 0)
        {
            // By this point any previous server and manager have already been torn down, and
            // nothing new is created.
            return false;
        }

        //Normally, Server only supports downstream Comm connections. For this app, we will simulate both directions
        //However, it will only be used as an incoming-connection listener
        oldServer = CreateOldServer();
        oldConnectionManager = CreateOldConnectionManager();

        foreach (var indexedHost in hostsHash)
        {
            var hostIndex = indexedHost.Key;
            var value = indexedHost.Value;
            // This key is what GetServerIdByConnection hands back to the event handlers.
            oldConnectionManager.AddServer(hostIndex, value.HostId, value.Host, value.CommPort);
        }

        // The server is started with an empty collection and only listens. The manager starts
        // after it.
        oldServer.Start([]);
        oldConnectionManager.Start();

        started = true;

        return true;
    }

    public void Stop()
    {
        if (started)
        {
            // Safe to dereference here, because started is true only after both objects were
            // created in Start.
            oldConnectionManager!.Stop();
            oldConnectionManager.OnConnected -= CommConnected;
            oldConnectionManager.OnDisconnected -= CommDisconnected;
            oldServer!.Stop();

            // hostsHash is left intact here and is cleared only by the next Start.
            foreach (var hostId in hostsHash.Keys)
            {
                oldConnectionManager.RemoveServer(hostId);
            }

            started = false;
        }
    }

    public void Dispose()
    {
        // Stop does nothing if Start never succeeded. Disposal still runs on whatever instances
        // exist.
        Stop();
        oldServer?.Dispose();
        oldConnectionManager?.Dispose();
        GC.SuppressFinalize(this);
    }

    private void AddHostToList(HostModel host)
    {
        // The index is Count+1, so the first host gets 1 and the third gets 3, matching row
        // positions 0 and 2.
        var index = hostsHash.Count + 1;
        hostsHash[index] = host;
        var newRow = Connections.NewRow();
        newRow["Id"] = index;
        newRow["Type"] = host.ServerType;
        newRow["PublicId"] = host.HostId;
        newRow["Host"] = host.Host;
        newRow["Port"] = host.CommPort;
        newRow["Connected"] = false;
        Connections.Rows.Add(newRow);
    }

    private void CommConnected(object? sender, ICommConnection e)
    {
        // The id comes back from the manager's registration in Start. Ids that are zero, negative
        // or not in hostsHash are ignored.
        var hostIndex = oldConnectionManager!.GetServerIdByConnection(e.DataLink);

        if (hostIndex > 0 && hostsHash.TryGetValue(hostIndex, out var value))
        {
            var isSecureConnection = e.DataLink.IsSecure();
            // Relies on the invariant that index n lives at row n-1.
            var row = Connections.Rows[hostIndex - 1];
            row["Connected"] = true;
            row["IsSecure"] = isSecureConnection;
            OnChanged?.Invoke(this, hostIndex);

            // An insecure link is still marked Connected, and it is additionally logged as an
            // error together with the SSL error status.
            if (!isSecureConnection)
            {
                log.ErrorFormat("Connected to server at {0}:{1}, but connection is not secure. Certificate status: {2}",
                    value.Host, value.CommPort, e.DataLink.SslError);
            }
        }
    }

    private void CommDisconnected(object? sender, ICommConnection e)
    {
        var hostIndex = oldConnectionManager!.GetServerIdByConnection(e.DataLink);

        if (hostIndex > 0 && hostsHash.TryGetValue(hostIndex, out var _))
        {
            // IsSecure keeps its last value after a disconnect. Only Connected is reset.
            Connections.Rows[hostIndex - 1]["Connected"] = false;
            OnChanged?.Invoke(this, hostIndex);
        }
    }
}
