/*
 * Connects the agent to the configured XDS servers and registers it with each one. Start
 * configures the shared ServerConnectionManager from CommConnectionOptions, hooks its connect and
 * disconnect events and adds each HOST:PORT entry from the Connection section. On connect, a
 * channel and XdsConnectionContext are stored in _activeConnections and a Register call sends this
 * host's identity, token and device ID. A failed registration waits an exponentially growing delay
 * and then disconnects. Disconnects remove the context, and GetConnection lets the server-side
 * channel find the context for an incoming call. OnServiceConnectionChanged reports true on each
 * successful registration and false on each tracked disconnect.
 */
using System.Globalization;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Comm.Log;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;
using Dratavo.DorriRo.VideoAgent.Hosting.Configuration.Options;
using Dratavo.DorriRo.VideoAgent.Hosting.Configuration.Options.MobiControl;
using System.Net;
using Dratavo.DorriRo.VideoAgent.Hosting.Configuration;

namespace Dratavo.DorriRo.VideoAgent.Comm.Client;

public sealed class XdsConnectionManager : IXdsConnectionManager, IDisposable
{
    /// <summary>
    /// Created with the manager; Start applies the comm options and event handlers to it before
    /// starting it, and Stop and Dispose shut it down.
    /// </summary>
    internal ServerConnectionManager ServerConnectionManager = new();

    public XdsConnectionManager(
        ILogger<XdsConnectionManager> logger,
        IServiceChannelFactoryWrapper serviceChannelFactoryWrapper, 
        IOptions<CommConnectionOptions> commConnectionOptions, 
        IOptionsMonitor<ConnectionOptions> connectionOptionsMonitor,
        IOptions<MobiControlPdbDeviceOptions> mobiControlPdbDeviceOptions,
        ILogWriter logWriter
    )
    {
        _logger = logger;
        _serviceChannelFactoryWrapper = serviceChannelFactoryWrapper;
        _commConnectionOptions = commConnectionOptions;
        _mobiControlPdbDeviceOptions = mobiControlPdbDeviceOptions;
        _logWriter = logWriter;

        // _connectionOptions must be set before GetComponentId reads it; the component ID is
        // computed once here, so later config reloads do not change it.
        ArgumentNullException.ThrowIfNull(connectionOptionsMonitor);
        _connectionOptions = connectionOptionsMonitor.CurrentValue;
        // Later edits to the config replace _connectionOptions, which affects the token read on
        // each registration; server addresses are read only once in Start, so address changes
        // after Start add no servers.
        connectionOptionsMonitor.OnChange(OnConnectionOptionsChanged);
        _componentId = GetComponentId();
    }

    /// <inheritdoc />
    public event EventHandler<bool>? OnServiceConnectionChanged;

    /// <summary>
    /// Filled in ProcessConnectedServer before registration and emptied in OnServerDisconnected, so
    /// a connection whose registration failed stays here until its disconnect event arrives.
    /// </summary>
    private readonly Dictionary<ICommConnection, XdsConnectionContext> _activeConnections = new();

    private readonly string _componentId;
    private readonly ILogger<XdsConnectionManager> _logger;
    private readonly IServiceChannelFactoryWrapper _serviceChannelFactoryWrapper;
    private readonly IOptions<CommConnectionOptions> _commConnectionOptions;
    private readonly IOptions<MobiControlPdbDeviceOptions> _mobiControlPdbDeviceOptions;
    private readonly ILogWriter _logWriter;
    /// <summary>
    /// Consecutive registration failures across all servers; used as the shift in the retry delay,
    /// capped at DelayMaxIncrementTimes and reset to zero on any successful registration.
    /// </summary>
    private int _registrationFailuresCount;
    private ConnectionOptions _connectionOptions;

    private string GetComponentId()
    {
        // A missing or blank ComponentId gets a fresh GUID, which is written back to the
        // Connection section under the key ComponentId so later runs reuse it. A present value is
        // only trimmed; ProcessConnectedServer parses it with Guid.Parse, so a non-GUID value
        // makes every registration throw and take the failure path.
        if (string.IsNullOrWhiteSpace(_connectionOptions.ComponentId))
        {
            _logger.LogInformation("No component ID was not found in {ConfigIniPath}, generating a new one", ConnectionOptions.Path);
            Guid newComponentId = Guid.NewGuid();
            string componentId = newComponentId.ToString();
            _logger.LogInformation("Saving generated component ID {ComponentId} to {ConfigIniPath}",
                componentId, ConnectionOptions.Path);
            IniUtils.WritePrivateProfileString(
                ConnectionOptions.SectionKey, nameof(_connectionOptions.ComponentId), componentId, ConnectionOptions.Path);
            return componentId;
        }

        string trimmedComponentId = _connectionOptions.ComponentId.Trim();
        _logger.LogInformation("Found component ID {ComponentId} in {ConfigIniPath}",
            trimmedComponentId, ConnectionOptions.Path);
        return trimmedComponentId;
    }

    private void OnConnectionOptionsChanged(ConnectionOptions newOptions)
    {
        _logger.LogDebug("Configuration file was changed, reloading [Connection] section");
        _connectionOptions = newOptions;
    }

    /// <summary>
    /// Start the comm XDS connection manager
    /// </summary>
    public void Start()
    {
        // Routes the comm library's own logging through the injected writer and registers
        // RemoteCallMsg with the message factory before any connection is started.
        Dratavo.Comm.Log.LogWriter = _logWriter;            
        MessageFactory.Register(typeof(RemoteCallMsg));
        ServerConnectionManager.SecureConnectionOnly = _commConnectionOptions.Value.SecureConnectionsOnly;
        ServerConnectionManager.Environment.Configuration.Ssl = _commConnectionOptions.Value.UseSsl;
        ServerConnectionManager.Protocol.PulseInterval = _commConnectionOptions.Value.PulseInterval;
        ServerConnectionManager.DelayMaxIncrementTimes = _commConnectionOptions.Value.DelayMaxIncrementTimes;
        ServerConnectionManager.TimeoutMilliseconds = _commConnectionOptions.Value.TimeoutMilliseconds;
        // Handlers are attached before Start so that the first connections already reach
        // OnServerConnected and OnServerDisconnected.
        ServerConnectionManager.OnConnected += OnServerConnected;
        ServerConnectionManager.OnDisconnected += OnServerDisconnected;
        _logger.LogInformation("Starting XDS connection manager");
        ServerConnectionManager.Start();

        // Without a device ID no servers are added, so the manager runs but never connects;
        // ProcessConnectedServer repeats this check.
        if (_mobiControlPdbDeviceOptions.Value.DeviceId == null)
        {
            _logger.LogError("Unable to retrieve MobiControl Device ID from pdb.ini");
            return;
        }

        AddServers();
    }

    /// <summary>
    /// As an event handler this is async void. Any exception from processing, such as a duplicate
    /// key in _activeConnections, a failed DNS lookup or a bad component ID, is logged and sent
    /// through the same delay-and-disconnect path as a rejected registration.
    /// </summary>
    private async void OnServerConnected(object? sender, ICommConnection connection)
    {
        try
        {
            await ProcessConnectedServer(connection);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred when connecting to XDS {Connection}", connection.DataLink.RemoteEndPointAsString);  
            await ProcessRegistrationFailureAsync(connection);
        }
    }

    /// <summary>
    /// Process an XDS successful connection, including creating an RPC channel and registering XVA with XDS using the ComponentId and input token.
    /// </summary>
    /// <param name="connection">The connection to XDS</param>
    internal async Task ProcessConnectedServer(ICommConnection connection)
    {
        _logger.LogInformation("Processing connection to {Endpoint}", connection.DataLink.RemoteEndPointAsString);
        int serverId = ServerConnectionManager.GetServerIdByConnection(connection.DataLink);
        IXvaClientChannel channel = _serviceChannelFactoryWrapper.CreateChannel<IXvaClientChannel>(connection)!;
        XdsConnectionContext xdsConnectionContext = new(serverId, connection, channel);
        // Stored before registration so GetConnection can find it; Add throws if this connection
        // is already present, which OnServerConnected catches.
        _activeConnections.Add(connection, xdsConnectionContext);

        // The name resolved for localhost is sent as the FQDN, while HostName is the plain local
        // machine name.
        IPHostEntry localHostEntry = await Dns.GetHostEntryAsync("localhost");
        
        const uint xvaInstanceId = 0u;
        XvaInstance xvaInstance = new()
        {
            AppVersion = GetAppVersion() ?? "",
            ComponentId = Guid.Parse(_componentId),
            Fqdn = localHostEntry.HostName,
            HostName = Dns.GetHostName(),
            IsRunning = true
        };
        _logger.LogDebug("Registering with server {ServerId} at {Endpoint}", serverId,
            connection.DataLink.RemoteEndPointAsString);
        string token = _connectionOptions.Token ?? "";
        string? deviceId = _mobiControlPdbDeviceOptions.Value.DeviceId;
        if (deviceId == null)
        {
            _logger.LogError("Unable to retrieve MobiControl Device ID from pdb.ini");
            await ProcessRegistrationFailureAsync(connection);
            return;
        }
        // The device ID is trimmed before sending, and the token falls back to an empty string
        // when none is configured.
        RegisterResponse response = await channel.Register(xvaInstance,xvaInstanceId, token, deviceId.Trim());
        if (response.ErrorCode != RegisterErrorCode.OK)
        {
            // InvalidToken only gets its own message; every non-OK code, InvalidToken included,
            // then takes the failure path.
            if (response.ErrorCode == RegisterErrorCode.InvalidToken)    
            {
                _logger.LogError("Registration failed due to an invalid token, a new token was issued via MobiControl and will be arriving soon");
            }
            else
            {
                _logger.LogError("Registration failed, {ErrorCode}", response.ErrorCode.ToString());
            }
            await ProcessRegistrationFailureAsync(connection);
            return;
        }
        
        // Success resets the shared failure count, so the next failure on any server starts again
        // at the base delay.
        _registrationFailuresCount = 0;
        OnServiceConnectionChanged?.Invoke(this, true);
        _logger.LogInformation("Successfully registered with server {ServerId} at {Endpoint}, ready to stream",
            serverId, connection.DataLink.RemoteEndPointAsString);
    }

    private async Task ProcessRegistrationFailureAsync(ICommConnection connection)
    {
        // The delay is DelayMilliseconds shifted left by the failure count, and the count is
        // raised only while below DelayMaxIncrementTimes. For example, with a 1000 ms base and a
        // cap of 3, successive failures wait 1000, 2000, 4000 and 8000 ms, then 8000 ms each time
        // after that.
        int currDelay = ServerConnectionManager.DelayMilliseconds << _registrationFailuresCount;
        if (_registrationFailuresCount < ServerConnectionManager.DelayMaxIncrementTimes)
        {
            _registrationFailuresCount++;
        }

        // Integer division, so a 1500 ms delay is logged as 1 second.
        _logger.LogDebug("Waiting for {Delay} seconds before retrying connection", currDelay/1000);
        await Task.Delay(currDelay);
        // Disconnect runs only after the delay, so the connection stays open while waiting.
        connection.Disconnect();
    }
    
    private static string? GetAppVersion()
    {
        // Falls back to the executing assembly when there is no entry assembly; a file without a
        // file version yields null, which the caller turns into an empty string.
        Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
        return fileVersionInfo.FileVersion;
    }

    private void OnServerDisconnected(object? sender, ICommConnection connection)
    {
        // Only connections tracked in _activeConnections raise OnServiceConnectionChanged with
        // false; others are only logged.
        if (!_activeConnections.Remove(connection, out XdsConnectionContext? xdsConnection))
        {
            _logger.LogWarning("Server {Endpoint} disconnected but wasn't in list of active connections", connection.DataLink.RemoteEndPointAsString);
            return;
        }

        _logger.LogInformation("Server {ServerId} at {Endpoint} disconnected", xdsConnection.CommServerId, connection.DataLink.RemoteEndPointAsString);
        // Raised for each tracked disconnect, even while other servers are still connected.
        OnServiceConnectionChanged?.Invoke(this, false);
    }

    private void AddServers()
    {
        string? serverAddresses = _connectionOptions.ServerAddresses;
        if (serverAddresses == null)
        {
            _logger.LogError("Unable to retrieve server addresses from config.ini");
            return;
        }

        // Empty entries are dropped and the rest trimmed before numbering, so
        // "hostA:9000,,hostB:9001" gives ids 1 and 2; an entry rejected by AddServer still uses up
        // its id.
        string[] addresses = serverAddresses.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        for (int i = 0; i < addresses.Length; i++)
        {
            string address = addresses[i];
            AddServer(address, i + 1);
        }
    }

    /// <summary>
    /// Splitting on ':' with empty entries removed must give exactly two parts, so "host:" or an
    /// IPv6 literal with its own colons is rejected. Each failed check logs and skips the server
    /// without throwing.
    /// </summary>
    private void AddServer(string serverAddress, int id)
    {
        //parse
        string[] serverAddressSegments = serverAddress.Split(":", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        //check segment length
        if (serverAddressSegments.Length != 2)
        {
            _logger.LogError("Error parsing server address segments for server {ServerId}, should be in format HOST:PORT but is {ServerAddress}", id, serverAddress);
            return;
        }

        //check hostname
        string hostname = serverAddressSegments[0];
        // CheckHostName accepts DNS names and IPv4 or IPv6 addresses; only a name it cannot
        // classify is rejected here.
        if (Uri.CheckHostName(hostname) == UriHostNameType.Unknown)
        {
            _logger.LogError("Error parsing server address hostname for server {ServerId}, hostname format is unknown: {Hostname}", id, hostname);
            return;
        }
        _logger.LogDebug("Successfully parsed hostname for server {ServerId}", id);

        //check port
        if (!int.TryParse(serverAddressSegments[1], NumberStyles.Integer, new NumberFormatInfo(), out int port))
        {
            // The port only has to parse as an integer under NumberStyles.Integer, which also
            // allows a sign; no port range is enforced here.
            _logger.LogError("Error parsing server address port for server {ServerId}, port must be an integer but is {PortString}", id, serverAddressSegments[1]);
            return;
        }
        _logger.LogDebug("Successfully parsed port for server {ServerId}", id);

        //add the server
        _logger.LogDebug("Adding server {ServerId} at {ServerAddress}", id, serverAddress);
        // The full address string is passed along with the parsed host and port.
        ServerConnectionManager.AddServer(id, serverAddress, hostname, port);
        _logger.LogInformation("Successfully added server {ServerId}", id);
    }

    /// <summary>
    /// Stop the comm XDS connection manager.
    /// </summary>
    public void Stop()
    {
        // Stops the manager without disposing it; Dispose releases it separately.
        ServerConnectionManager.Stop();
    }

    /// <summary>
    /// Gets the XdsConnectionContext on this manager based on the communication connection.
    /// </summary>
    /// <param name="connection">The comm connection.</param>
    /// <returns>The XDS connection context.</returns>
    public XdsConnectionContext? GetConnection(ICommConnection connection)
    {
        // Returns null rather than throwing when the connection is unknown, for example for a call
        // arriving on a connection already removed by a disconnect.
        if (!_activeConnections.TryGetValue(connection, out XdsConnectionContext? context))
        {
            _logger.LogError("Could not find active connection for {Endpoint}", connection.DataLink.RemoteEndPointAsString);
            return null;
        }

        return context;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        ServerConnectionManager.Dispose();
    }
}
