/*
 * Keeps this agent connected and registered with every configured XDS server. The constructor
 * settles the component ID, creating and saving one if none is configured, and converts a
 * plain-text stored token to protected form. Start copies the comm options onto
 * ServerConnectionManager, attaches the connect and disconnect handlers, starts it, and then adds
 * each HOST:PORT entry from the configuration as a server. On each connect a channel and context
 * are created and tracked, and the agent registers with its instance details, token and device ID.
 * Success raises OnServiceConnectionChanged(true); any failure waits an exponentially growing
 * delay and then drops the connection.
 */
using Dratavo.Comm;
using static Dratavo.Comm.Log;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.VideoAgent.Configuration;
using Dratavo.DorriRo.VideoAgent.Configuration.Options;
using Dratavo.DorriRo.VideoAgent.Configuration.Registry;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Globalization;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;

namespace Dratavo.DorriRo.VideoAgent.Comm.Client
{
    public sealed class XdsConnectionManager : IXdsConnectionManager, IDisposable
    {
        private const string RegistryKeyPath = "HKLM\\SOFTWARE\\WOW6432Node\\DRATAVO\\DorriRo\\VideoAgent\\Connection";

        private readonly string _componentId;
        private readonly ILogger<XdsConnectionManager> _logger;
        private readonly IServiceChannelFactoryWrapper _serviceChannelFactoryWrapper;
        private readonly IOptions<CommConnectionOptions> _commConnectionOptions;
        private readonly IOptions<MobiControlPdbDeviceOptions> _mobiControlPdbDeviceOptions;
        private readonly IConnectionSettingsStore _settingsStore;
        private readonly ILogWriter _logWriter;
        /// <summary>
        /// One counter shared by every server connection. It sets the shift in the retry delay,
        /// rises by one per failure up to DelayMaxIncrementTimes, and is reset to zero by any
        /// successful registration.
        /// </summary>
        private int _registrationFailuresCount;
        private readonly ConnectionOptions _connectionOptions;
        /// <summary>
        /// Maps each connection that reached ProcessConnectedServer to its context. Entries are
        /// added before registration is tried and removed only in OnServerDisconnected, so a
        /// connection whose registration failed stays listed until its disconnect is reported.
        /// </summary>
        private readonly Dictionary<ICommConnection, XdsConnectionContext> _activeConnections = new();
        /// <summary>
        /// Internal and assignable rather than readonly; Start configures and starts whatever
        /// instance the field holds at that moment, and Stop and Dispose act on the same instance.
        /// </summary>
        internal ServerConnectionManager ServerConnectionManager = new();

        public event EventHandler<bool>? OnServiceConnectionChanged;

        public XdsConnectionManager(
            ILogger<XdsConnectionManager> logger,
            IServiceChannelFactoryWrapper serviceChannelFactoryWrapper,
            IOptions<CommConnectionOptions> commConnectionOptions,
            IOptions<ConnectionOptions> connectionOptions,
            IOptions<MobiControlPdbDeviceOptions> mobiControlPdbDeviceOptions,
            IConnectionSettingsStore settingsStore,
            ILogWriter logWriter
        )
        {
            _logger = logger;
            _serviceChannelFactoryWrapper = serviceChannelFactoryWrapper;
            _commConnectionOptions = commConnectionOptions;
            _mobiControlPdbDeviceOptions = mobiControlPdbDeviceOptions;
            _settingsStore = settingsStore;
            _logWriter = logWriter;

            // Order matters here: _connectionOptions and _settingsStore must already be set when
            // GetComponentId and EnsureTokenEncryptedAtRest run below.
            ArgumentNullException.ThrowIfNull(connectionOptions);
            _connectionOptions = connectionOptions.Value;
            _componentId = GetComponentId();
            EnsureTokenEncryptedAtRest();
        }

        /// <summary>
        /// A missing or blank configured ID yields a new GUID, which is written through
        /// _settingsStore under ComponentId and used for this run. A configured value is only
        /// trimmed, not validated. ProcessConnectedServer later calls Guid.Parse on it, so a
        /// non-GUID value makes every registration attempt throw and go through the failure
        /// back-off.
        /// </summary>
        private string GetComponentId()
        {
            if (string.IsNullOrWhiteSpace(_connectionOptions.ComponentId))
            {
                _logger.LogInformation("No component ID was found in {RegistryKeyPath}, generating a new one",
                    RegistryKeyPath);
                var id = Guid.NewGuid().ToString();
                _logger.LogInformation("Saving generated component ID {ComponentId} to {RegistryKeyPath}", id,
                    RegistryKeyPath);
                _settingsStore.SetValue("ComponentId", id);
                return id;
            }

            var componentId = _connectionOptions.ComponentId.Trim();
            _logger.LogInformation("Found component ID {ComponentId} in {RegistryKeyPath}", componentId,
                RegistryKeyPath);
            return componentId;
        }

        /// <summary>
        /// Reads the connection token from the registry and, if it is stored in plain text,
        /// re-writes it in protected form. Tokens already protected (or empty) are returned unchanged.
        /// <see cref="GetDecryptedToken"/> turns the stored value back into the plain token.
        /// </summary>
        private string EnsureTokenEncryptedAtRest()
        {
            var storedToken = _settingsStore.GetValue("Token");
            if (string.IsNullOrWhiteSpace(storedToken) || TokenProtector.IsProtected(storedToken))
            {
                return storedToken;
            }

            try
            {
                _logger.LogInformation("Encrypting connection token at rest in {RegistryKeyPath}",
                    RegistryKeyPath);
                var protectedToken = TokenProtector.Protect(storedToken);
                _settingsStore.SetValue("Token", protectedToken);
                _logger.LogInformation("Successfully encrypted connection token at rest in {RegistryKeyPath}",
                    RegistryKeyPath);
                return protectedToken;
            }
            catch (PlatformNotSupportedException ex)
            {
                _logger.LogError(ex, "Unable to encrypt connection token at rest in {RegistryKeyPath}",
                    RegistryKeyPath);
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                _logger.LogError(ex,
                    "Failed to encrypt connection token at rest in {RegistryKeyPath}, token remains in plain text in the registry",
                    RegistryKeyPath);
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.LogError(ex,
                    "Access denied encrypting connection token at rest in {RegistryKeyPath}, the XVA service account needs write access to the key",
                    RegistryKeyPath);
            }
            catch (System.Security.SecurityException ex)
            {
                _logger.LogError(ex,
                    "Access denied encrypting connection token at rest in {RegistryKeyPath}, the XVA service account needs write access to the key",
                    RegistryKeyPath);
            }

            // Any handled failure keeps the plain-text value stored and returns it;
            // GetDecryptedToken then uses that value as the plain token.
            return storedToken;
        }

        /// <summary>
        /// Calls EnsureTokenEncryptedAtRest on every use, so a token written in plain text after
        /// start-up is protected at the next registration. A value that is not protected, including
        /// one whose protection failed, is returned as it is. Any handled decryption error yields
        /// an empty string, and registration still goes ahead with that.
        /// </summary>
        private string GetDecryptedToken()
        {
            var storedToken = EnsureTokenEncryptedAtRest();
            if (string.IsNullOrEmpty(storedToken))
            {
                _logger.LogDebug("No connection token found in {RegistryKeyPath}",
                    RegistryKeyPath);
                return string.Empty;
            }

            if (!TokenProtector.IsProtected(storedToken))
            {
                return storedToken;
            }

            try
            {
                var decryptedToken = TokenProtector.Unprotect(storedToken);
                _logger.LogDebug("Successfully decrypted connection token stored in {RegistryKeyPath}",
                    RegistryKeyPath);
                return decryptedToken;
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                _logger.LogError(ex, "Failed to decrypt connection token stored in {RegistryKeyPath}",
                    RegistryKeyPath);
                return string.Empty;
            }
            catch (FormatException ex)
            {
                _logger.LogError(ex, "Connection token stored in {RegistryKeyPath} is malformed",
                    RegistryKeyPath);
                return string.Empty;
            }
            catch (PlatformNotSupportedException ex)
            {
                _logger.LogError(ex, "Unable to decrypt connection token stored in {RegistryKeyPath}",
                    RegistryKeyPath);
                return string.Empty;
            }
        }

        public void Start()
        {
            // Sets static comm-library state, the log writer and the RemoteCallMsg message type,
            // before the connection manager starts.
            Log.LogWriter = _logWriter;
            MessageFactory.Register(typeof(RemoteCallMsg));
            ServerConnectionManager.SecureConnectionOnly = _commConnectionOptions.Value.SecureConnectionsOnly;
            ServerConnectionManager.Environment.Configuration.Ssl = _commConnectionOptions.Value.UseSsl;
            ServerConnectionManager.Protocol.PulseInterval = _commConnectionOptions.Value.PulseInterval;
            ServerConnectionManager.DelayMaxIncrementTimes = _commConnectionOptions.Value.DelayMaxIncrementTimes;
            ServerConnectionManager.DelayMilliseconds = _commConnectionOptions.Value.DelayMilliseconds;
            ServerConnectionManager.TimeoutMilliseconds = _commConnectionOptions.Value.TimeoutMilliseconds;
            // The handlers are attached before ServerConnectionManager.Start, so connection events
            // raised once it runs reach them. Each call to Start attaches another copy of both
            // handlers.
            ServerConnectionManager.OnConnected += OnServerConnected;
            ServerConnectionManager.OnDisconnected += OnServerDisconnected;

            _logger.LogInformation("Starting XDS connection manager");
            ServerConnectionManager.Start();

            // Without a device ID this method adds no servers. ProcessConnectedServer checks the
            // ID again because it reads it from the options on each registration.
            if (_mobiControlPdbDeviceOptions.Value.DeviceId == null)
            {
                _logger.LogError("Unable to retrieve MobiControl Device ID from pdb.ini");
                return;
            }

            AddServers();
        }

        /// <summary>
        /// This is an async void event handler, so nothing awaits it. Every exception from
        /// ProcessConnectedServer is caught here, such as a DNS failure, a non-GUID component ID or
        /// a duplicate dictionary key, and goes through the back-off-and-disconnect path.
        /// </summary>
        private async void OnServerConnected(object? sender, ICommConnection connection)
        {
            try
            {
                await ProcessConnectedServer(connection);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred when connecting to XDS {Connection}",
                    connection.DataLink.RemoteEndPointAsString);
                await ProcessRegistrationFailureAsync(connection);
            }
        }

        internal async Task ProcessConnectedServer(ICommConnection connection)
        {
            _logger.LogInformation("Processing connection to {Endpoint}", connection.DataLink.RemoteEndPointAsString);

            var serverId = ServerConnectionManager.GetServerIdByConnection(connection.DataLink);
            var channel = _serviceChannelFactoryWrapper.CreateChannel<IXvaClientChannel>(connection);
            var serverConnectionContext = new XdsConnectionContext(serverId, connection, channel);
            // Dictionary.Add throws if this connection is already tracked, and that exception
            // lands in OnServerConnected's catch. The context is tracked before registering, so
            // GetConnection already resolves it while Register is in flight.
            _activeConnections.Add(connection, serverConnectionContext);

            // The host name from this localhost lookup is sent as the FQDN, while HostName below
            // comes from Dns.GetHostName.
            var ipHostEntry = await Dns.GetHostEntryAsync("localhost");

            var xvaInstance = new XvaInstance()
            {
                AppVersion = GetAppVersion() ?? "",
                ComponentId = Guid.Parse(_componentId),
                Fqdn = ipHostEntry.HostName,
                HostName = Dns.GetHostName(),
                IsRunning = true
            };

            _logger.LogDebug("Registering with server {ServerId} at {Endpoint}", serverId,
                connection.DataLink.RemoteEndPointAsString);
            var token = GetDecryptedToken();
            var deviceId = _mobiControlPdbDeviceOptions.Value.DeviceId;
            if (deviceId == null)
            {
                _logger.LogError("Unable to retrieve MobiControl Device ID from pdb.ini");
                await ProcessRegistrationFailureAsync(connection);
                return;
            }
            try
            {
                // The device ID is trimmed before sending. The token is empty when none is stored
                // or decryption failed.
                var registerResponse = await channel.Register(xvaInstance, 0, token, deviceId.Trim());
                // Any error code other than NoError counts as a failure. InvalidSystemToken only
                // gets a different log message and follows the same back-off path.
                if (registerResponse.ErrorCode != RegisterErrorCode.NoError)
                {
                    if (registerResponse.ErrorCode == RegisterErrorCode.InvalidSystemToken)
                    {
                        _logger.LogError("Registration failed due to an invalid token, a new token was issued via MobiControl and will be arriving soon");
                    }
                    else
                    {
                        _logger.LogError("Registration failed, {ErrorCode}", registerResponse.ErrorCode.ToString());
                    }

                    await ProcessRegistrationFailureAsync(connection);
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unable to register with server {ServerId}", serverId);
                await ProcessRegistrationFailureAsync(connection);
                return;
            }

            // Only a successful registration resets the shared counter, so the next failure on any
            // server waits the base DelayMilliseconds again.
            _registrationFailuresCount = 0;
            OnServiceConnectionChanged?.Invoke(this, true);
            _logger.LogInformation("Successfully registered with server {ServerId} at {Endpoint}, ready to stream",
                serverId, connection.DataLink.RemoteEndPointAsString);
        }

        /// <summary>
        /// The delay is DelayMilliseconds shifted left by the failure count, which stops rising at
        /// DelayMaxIncrementTimes. With 1000 ms and a cap of 3, successive failures wait 1000,
        /// 2000, 4000 and 8000 ms, then 8000 ms for each further failure. The count is read before
        /// it is raised, so the first failure waits the base delay. The connection is dropped only
        /// after the wait.
        /// </summary>
        private async Task ProcessRegistrationFailureAsync(ICommConnection connection)
        {
            // back off exponentially to not spam the server on errors
            var delayInMs = ServerConnectionManager.DelayMilliseconds << _registrationFailuresCount;
            if (_registrationFailuresCount < ServerConnectionManager.DelayMaxIncrementTimes)
            {
                _registrationFailuresCount++;
            }

            _logger.LogDebug("Waiting for {Delay} seconds before retrying connection", delayInMs / 1000);
            await Task.Delay(delayInMs);
            connection.Disconnect();
        }

        /// <summary>
        /// Uses the entry assembly, falling back to the executing one when GetEntryAssembly returns
        /// null, and reads the version from its file on disk.
        /// </summary>
        private static string? GetAppVersion()
        {
            var assembly = System.Reflection.Assembly.GetEntryAssembly() ??
                           System.Reflection.Assembly.GetExecutingAssembly();

            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return fileVersionInfo.FileVersion;
        }

        /// <summary>
        /// Only connections added by ProcessConnectedServer raise
        /// OnServiceConnectionChanged(false). That includes connections whose registration failed
        /// and never raised true; connections that were never tracked are only logged.
        /// </summary>
        private void OnServerDisconnected(object? sender, ICommConnection connection)
        {
            if (!_activeConnections.Remove(connection, out var info))
            {
                _logger.LogWarning("Server {Endpoint} disconnected but wasn't in list of active connections",
                    connection.DataLink.RemoteEndPointAsString);
                return;
            }

            _logger.LogInformation("Server {ServerId} at {Endpoint} disconnected", info.CommServerId,
                connection.DataLink.RemoteEndPointAsString);
            OnServiceConnectionChanged?.Invoke(this, false);
        }

        private void AddServers()
        {
            // Reads a comma-separated HOST:PORT list and drops blank entries and surrounding
            // spaces, so "a:1, ,b:2" gives two servers with IDs 1 and 2.
            var serverAddresses = _connectionOptions.ServerAddresses
                .Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            if (serverAddresses.Length == 0)
            {
                _logger.LogError("No server addresses found in the registry, exiting");
                // This exception leaves Start after ServerConnectionManager has already been
                // started.
                throw new ConfigurationErrorsException("No server addresses found in the registry");
            }

            for (var id = 0; id < serverAddresses.Length; id++)
            {
                var serverAddress = serverAddresses[id];
                // The first invalid entry throws; the entries before it have already been added.
                if (!AddServer(serverAddress, id + 1))
                {
                    _logger.LogError("ServerAddresses entry {ServerAddress} in the registry is not a valid address. " +
                                     "Configuration may be corrupt, exiting", serverAddress);
                    throw new ConfigurationErrorsException("Invalid server address entry is specified in the registry");
                }
            }
        }

        /// <summary>
        /// Validates one entry and passes it to ServerConnectionManager with the given ID and the
        /// trimmed entry text as the address. Because the split is on colons, "host:8080" passes as
        /// host and 8080, while any entry with more than one colon, such as an IPv6 literal, gives
        /// more than two segments and is rejected.
        /// </summary>
        private bool AddServer(string serverAddress, int id)
        {
            var segments = serverAddress.Split(":", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (segments.Length != 2)
            {
                _logger.LogError("Error parsing server address segments for server {ServerId}, should be in format HOST:PORT but is {ServerAddress}", id, serverAddress);
                return false;
            }

            var hostname = segments[0];
            // CheckHostName accepts DNS names and IPv4 or IPv6 literals; only Unknown is rejected.
            if (Uri.CheckHostName(hostname) == UriHostNameType.Unknown)
            {
                _logger.LogError("Error parsing server address hostname for server {ServerId}, hostname format is unknown: {Hostname}", id, hostname);
                return false;
            }

            _logger.LogDebug("Successfully parsed hostname for server {ServerId}", id);

            // A new NumberFormatInfo keeps the current culture out of the parse.
            // NumberStyles.Integer allows a leading sign and surrounding whitespace, and 0 is
            // accepted because only values outside 0 to 65535 fail.
            if (!int.TryParse(segments[1], NumberStyles.Integer, new NumberFormatInfo(), out var port) || port < 0 || port > 65535)
            {
                _logger.LogError("Error parsing server address port for server {ServerId}, port must be a positive integer less than or equal to 65535 but is {PortString}", id, segments[1]);
                return false;
            }

            _logger.LogDebug("Successfully parsed port for server {ServerId}", id);
            _logger.LogDebug("Adding server {ServerId} at {ServerAddress}", id, serverAddress);
            ServerConnectionManager.AddServer(id, serverAddress, hostname, port);
            _logger.LogInformation("Successfully added server {ServerId}", id);
            return true;
        }

        /// <summary>
        /// Only ServerConnectionManager is stopped; this method neither detaches the handlers nor
        /// clears _activeConnections.
        /// </summary>
        public void Stop()
        {
            ServerConnectionManager.Stop();
        }

        public XdsConnectionContext? GetConnection(ICommConnection connection)
        {
            // A null connection throws. A connection that is not tracked logs an error and returns
            // null, which XvaServerChannel reports as a missing client channel.
            ArgumentNullException.ThrowIfNull(connection);

            if (!_activeConnections.TryGetValue(connection, out var info))
            {
                _logger.LogError("Could not find active connection for {Endpoint}", connection.DataLink.RemoteEndPointAsString);
                return null;
            }

            return info;
        }

        public void Dispose()
        {
            ServerConnectionManager.Dispose();
        }
    }
}
