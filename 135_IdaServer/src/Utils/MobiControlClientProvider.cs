using Ida.Server.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Converters;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Service.Contracts.Account;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ida.Server.Utils;

/// <summary>
/// Provides methods for creating and managing connections to a MobiControl server, including session acquisition,
/// retrieval of device connection information, and authentication.
/// </summary>
/// <remarks>MobiControlClientProvider encapsulates the logic required to interact with a MobiControl server using
/// the supplied configuration, authentication, caching, and logging services. It acquires and caches session
/// information for efficient reuse, and provides methods to create MobiControl API clients configured with the
/// appropriate session and server certificate. This class is intended for use in environments where multiple clients
/// require access to MobiControl services, and where session management should be transparent to consumers. Thread
/// safety and session caching are handled internally to minimize repeated authentication and session acquisition
/// overhead.</remarks>
internal sealed class MobiControlClientProvider
{
    /// <summary>
    /// Represents a set of connection parameters required to establish and authenticate a MobiControl API session.
    /// </summary>
    private record MobiControlConnection(string SessionId, IRestApiConfig ApiConfig, System.Version McVersion);

    private readonly ILogger<MobiControlClientProvider> _logger;
    private readonly IConfigurationService _configurationService;
    private readonly AssistTokenProvider _assistTokenProvider;
    private readonly IEncryptionManager _encryptionManager;
    private readonly IMemoryCache _memoryCache;
    private readonly string _connectionString;
    private readonly Uri _defaultAssistApiUri;
    private readonly SemaphoreSlim _semaphoreClient;

    /// <summary>
    /// Initializes a new instance of the MobiControlClientProvider class with the specified configuration,
    /// authentication, caching, and logging services.
    /// </summary>
    /// <param name="configurationService">The service used to retrieve application and global configuration settings required for MobiControl client
    /// operations.</param>
    /// <param name="assistTokenProvider">The provider responsible for supplying authentication tokens used when acquiring MobiControl sessions.</param>
    /// <param name="encryptionManager">The manager used to handle encryption and decryption tasks related to MobiControl communications.</param>
    /// <param name="memoryCache">The in-memory cache used to store session information and improve performance when managing MobiControl
    /// connections.</param>
    /// <param name="logger">The logger used to record informational and error messages during client provider operations.</param>
    public MobiControlClientProvider(
        IConfigurationService configurationService,
        AssistTokenProvider assistTokenProvider,
        IEncryptionManager encryptionManager,
        IMemoryCache memoryCache,
        ILogger<MobiControlClientProvider> logger)
    {
        _configurationService = configurationService;
        _assistTokenProvider = assistTokenProvider;
        _encryptionManager = encryptionManager;
        _memoryCache = memoryCache;
        _logger = logger;

        _connectionString = configurationService.Get().GlobalConfiguration["sqlConnectionString"];
        var assistConfig = configurationService.Get().AppConfiguration.GetSection("assist");
        _defaultAssistApiUri = new Uri(assistConfig.GetValue("url", "https://localhost/sotixsight"));
        _semaphoreClient = new SemaphoreSlim(1);
    }

    /// <summary>
    /// Creates and returns an authenticated MobiControl public service client for the specified connection.
    /// </summary>
    /// <param name="refresh">Not used.</param>
    /// <param name="deviceId">MobiControl device identifier for which to acquire a session.</param>
    /// <returns>An authenticated McPublicServiceClient instance configured with the server certificate and session key.</returns>
    public async Task<McPublicServiceClient> CreateMobiControlClient(bool refresh, string deviceId)
    {
        var mcConnectionId = 0;

        // Get MobiControl connection id for specific device
        using (var con = new SqlConnection(_connectionString))
        {
            await con.OpenAsync();

            using (var cmd = new SqlCommand("landanix_GetDeviceConnectionId", con)
            {
                CommandType = CommandType.StoredProcedure
            })
            {
                cmd.Parameters.AddWithValue("@mcDeviceId", deviceId);

                var id = await cmd.ExecuteScalarAsync();

                if (id == null || id == DBNull.Value)
                {
                    throw new InvalidOperationException("MC connection id for device is not found " + deviceId);
                }

                mcConnectionId = (int)id;
            }

            con.Close();
        }

        _logger.LogInformation("CreateMobiControlClient: Acquired MobiControl connection {McConnectionId} device {DeviceId}", mcConnectionId,
            deviceId);

        // Acquire session info
        var mcClientConfig = _configurationService.Get().AppConfiguration.GetSection("mc_client");
        var timeout = (mcClientConfig?.GetValue("request_timeout_seconds", 60) ?? 60);

        timeout *= timeout > 0 ? 1000 : 1;

        if (!await _semaphoreClient.WaitAsync(timeout))
        {
            throw new TimeoutException("Timed out acquiring MC client");
        }

        try
        {
            // Session info is cached for the duration of the session (expiry_minutes)
            var mcConnection = await _memoryCache.GetOrCreateAsync($"mcConnectionId{mcConnectionId}", async cacheEntry =>
            {
                _logger.LogInformation(
                    "CreateMobiControlClient: Creating new MobiControl client for connection {McConnectionId} device {DeviceId}", mcConnectionId,
                    deviceId);

                var serviceClientFactory = new ServiceClientFactory(new Dratavo.DorriRo.Framework.Core.Configuration.ConfigurationManager());
                var accountService = serviceClientFactory.CreateServiceClient<IAccountService>();
                var accessToken = _assistTokenProvider.GetAccessToken(_encryptionManager);

                accountService.Connection.ApplyToken(accessToken);

                var mcConnectionsService = serviceClientFactory.CreateServiceClient<IMcConnectionsService>();

                mcConnectionsService.Connection.ApplyToken(accessToken);

                var connections = await mcConnectionsService.GetMcConnections();
                var connection = connections.FirstOrDefault(c => c.Id == mcConnectionId) ?? throw new InvalidOperationException("MC connection for device is not found " +
                    deviceId);
                var mcSession = await accountService.GetMCServiceSession(connection.Id) ?? throw new InvalidOperationException("MC session is null");

                _logger.LogInformation(
                    "CreateMobiControlClient: Acquired new MobiControl session for connection {McConnectionId} device {DeviceId}",
                    mcConnectionId, deviceId);

                var apiConfig = connection.ToRestApiConfig(_defaultAssistApiUri);

                apiConfig.CertificatePath = mcClientConfig?["mc_server_cert_file"];

                var mcConnection = new MobiControlConnection(mcSession.AuthToken, apiConfig, connection.McVersion);
                var sessionExpiry = mcClientConfig?.GetValue("session_expiry_minutes", 60) ?? 60;

                cacheEntry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(sessionExpiry);
                cacheEntry.Value = mcConnection;

                return mcConnection;
            });

            // MC client create using the server certificate (hostnames are auth)
            var mcClient = new McPublicServiceClient(mcConnectionId, mcConnection.McVersion, mcConnection.ApiConfig,
                () => true, _memoryCache);

            mcClient.Connection.ApplyToken(mcConnection.SessionId);

            return mcClient;
        }
        catch (Exception ex)
        {
            _logger.LogError("Error acquiring MC API client {DeviceId} {Ex}", deviceId, ex);

            throw;
        }
        finally
        {
            _semaphoreClient.Release();
        }
    }
}
