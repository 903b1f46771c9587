/*
 * Hands out service proxies for location servers and keeps a connection manager's server list in
 * step with the service instances read from a repository. As a hosted service, StartAsync hooks
 * connection events, starts the manager and force-loads the instance list before releasing
 * GetService callers waiting on a start gate. LoadServices is the single path to that list: a
 * semaphore serializes it, a cache serves it until expiry, and each refresh diffs against the
 * previous list to add or remove servers. Connect and disconnect events register the client,
 * record which connection belongs to which server id, raise OnServiceConnectionChanged only for
 * the primary instance and drop that server's cached channels.
 */
namespace Dratavo.DorriRo.LocationService.Hosting.Client;

using System.Collections.Concurrent;
using EasyCaching.Core;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using Dratavo.DorriRo.LocationService.Hosting.Client.Comm;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

internal sealed partial class LocationServiceClient(
    IServerConnectionManager connectionManager,
    IServiceInstanceRepository serviceInstanceRepository,
    ILogger<LocationServiceClient> logger,
    IServerDiscoverer serverDiscoverer,
    IServiceProvider serviceProvider,
    IEasyCachingProviderFactory cacheFactory)
    : IDisposable, ILocationServiceClient, IHostedService
{
    /// <summary>
    /// Raised with true when a connection to the primary instance registers, and with false when a
    /// connection to the primary instance drops; secondary instances never raise it.
    /// </summary>
    public event EventHandler<bool>? OnServiceConnectionChanged;

    /// <summary>
    /// How long a loaded instance list stays cached before a non-forced load reads the repository
    /// again.
    /// </summary>
    public TimeSpan CacheExpiration { get; init; } = TimeSpan.FromSeconds(30);
    private const string CacheKey = "LocationServiceClient.ServiceInstances";

    public LocationServiceClientId ClientId { get; } =
        new(Guid.NewGuid(), serverDiscoverer.ServerType, serverDiscoverer.ServerId);

    public bool IsConnected { get; private set; }

    private readonly SemaphoreSlim _semaphore = new(initialCount: 1, maxCount: 1);
    /// <summary>
    /// Completed at the end of StartAsync, so GetService calls made earlier wait for the first
    /// instance load.
    /// </summary>
    private readonly TaskCompletionSource _startFlag = new(false);
    /// <summary>
    /// Channel proxies keyed by "serverId_FullTypeName", so each server and service type pair
    /// shares one channel until that server's entries are cleared.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _channels = new();
    /// <summary>
    /// Server id recorded per connection at connect time, used by OnDisconnected when the manager
    /// no longer resolves the link.
    /// </summary>
    private readonly ConcurrentDictionary<ICommConnection, int> _commConnections = new();
    /// <summary>
    /// Last loaded instances by id, which AdjustConnections diffs against to find added, changed
    /// and removed servers.
    /// </summary>
    private Dictionary<int, ServiceInstance> _previousServices = [];
    private readonly IEasyCachingProvider _cache = cacheFactory.GetDefaultCacheProvider();

    /// <summary>
    /// The locationId is not used; this forwards to the interface's parameterless overload.
    /// </summary>
    public Task<TService> GetService<TService>(Guid locationId)
        where TService : class => ((ILocationServiceClient)this).GetService<TService>();

    public async Task<TService> GetService<TService>(int serverId)
        where TService : class
    {
        // In case of user calls GetService right after it's been built through DI container
        await _startFlag.Task;

        // A positive id must appear in the loaded list, and 0 selects the primary instance; either
        // miss yields 0, e.g. asking for 7 when no instance 7 exists logs the warning and returns
        // null.
        serverId = await GetServiceId(serverId);
        if (serverId <= 0)
        {
            logger.LogWarning("No online service has been found");
            return default!;
        }

        // When this process hosts the requested location server, the local implementation from DI
        // is returned instead of a remote channel.
        if (IsCurrentLocationServer(serverId))
        {
            return (TService)serviceProvider.GetService(typeof(TService))!;
        }

        var connection = connectionManager.GetConnection(serverId);
        if (connection is null || !connection.DataLink.IsConnected)
        {
            // A missing or dropped connection invalidates that server's cached channels so they
            // are not handed out later.
            ClearCachedChannels(serverId);
            return default!;
        }

        var channelKey = GetChannelKey(serverId, typeof(TService));
        if (_channels.TryGetValue(channelKey, out var channel))
        {
            return (TService)channel;
        }

        channel = connection.CreateChannel<TService>();
        // If another caller added the key first, this channel is still returned but only the other
        // one stays cached.
        if (_channels.TryAdd(channelKey, channel))
        {
            logger.LogDebug("Cached channel '{Channel}'.", channelKey);
        }

        return (TService)channel;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        logger.LogInformation("Starting location service client {ClientId}.", ClientId);
        connectionManager.OnConnected += OnConnected;
        connectionManager.OnDisconnected += OnDisconnected;
        connectionManager.Start();

        // Forced so startup reads the repository and registers servers with the manager rather
        // than trusting a cached list.
        await LoadServices(true, cancellationToken);
        _startFlag.TrySetResult();
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        connectionManager.Stop();
        connectionManager.OnConnected -= OnConnected;
        connectionManager.OnDisconnected -= OnDisconnected;
        logger.LogInformation("Location service client {ClientId} stopped.", ClientId);

        return Task.CompletedTask;
    }

    /// <summary>
    /// In case serviceId is not 0, it returns the first service matching the ID
    /// In case it's 0, it returns the first primary service
    /// </summary>
    private async Task<int> GetServiceId(int serviceId = 0, bool force = false, CancellationToken token = default)
    {
        var services = await LoadServices(force, token);

        return serviceId > 0
            ? services.FirstOrDefault(item => item.Id == serviceId)?.Id ?? 0
            : services.FirstOrDefault(item => item is { IsPrimary: true })?.Id ?? 0;
    }

    /// <summary>
    /// With a null type the key ends at the underscore, e.g. "5_", a prefix that matches every
    /// channel of server 5 but not of server 55.
    /// </summary>
    private static string GetChannelKey(int server, Type? serviceType) => $"{server}_{serviceType?.FullName}";
    private bool IsCurrentLocationServer(int serverId) => ClientId.HostingServerType is ServerType.LocationService &&
                                                          ClientId.HostingServerId == serverId;

    private async void OnDisconnected(object? sender, ICommConnection connection)
    {
        var services = await LoadServices();
        // If the manager cannot resolve the link, the id recorded at connect time is used, or -1
        // when none was recorded.
        var serverId = connectionManager.GetServerIdByConnection(connection.DataLink);
        if (serverId <= 0)
        {
            serverId = _commConnections.GetValueOrDefault(connection, -1);
        }

        _commConnections.TryRemove(connection, out _);
        logger.LogInformation(
            "Client {ClientId} is now disconnected from {Server}",
            ClientId, connection.DataLink.RemoteEndPointAsString);

        // Ignored unless the id belongs to a primary instance in the current list; -1 never
        // matches.
        if (services.All(service => service.Id != serverId || !service.IsPrimary))
        {
            logger.LogDebug(
                "Client {ClientId} secondary {Server} status change is ignored",
                ClientId, connection.DataLink.RemoteEndPointAsString);
            return;
        }

        IsConnected = false;
        OnServiceConnectionChanged?.Invoke(this, IsConnected);
        logger.LogDebug(
            "Client {ClientId} primary {Server} status changed",
            ClientId, connection.DataLink.RemoteEndPointAsString);
    }

    private async void OnConnected(object? sender, ICommConnection connection)
    {
        var client = connection.CreateChannel<IChannelManager>();
        var serverId = connectionManager.GetServerIdByConnection(connection.DataLink);
        _commConnections.AddOrUpdate(connection, serverId, (_, _) => serverId);
        try
        {
            // A false answer means the server refused this client, so it is removed from the
            // manager.
            var isAccepted = client.Register(ClientId);
            if (isAccepted)
            {
                logger.LogInformation(
                    "Client {ClientId} is now connected to {Server} (#{ServerId})",
                    ClientId, connection.DataLink.RemoteEndPointAsString, serverId);
                ClientConnectionVerifier.MarkClientConnection(connection, this);

                // Forces a reload so the primary check uses current repository data instead of the
                // cached list.
                var primaryServiceId = await GetServiceId(0, true);
                if (serverId == primaryServiceId)
                {
                    IsConnected = true;
                    OnServiceConnectionChanged?.Invoke(this, IsConnected);
                    logger.LogDebug("Client {ClientId} primary status changed for {Server} (#{ServerId})",
                        ClientId, connection.DataLink.RemoteEndPointAsString, serverId);
                }
                else
                {
                    logger.LogDebug(
                        "Client {ClientId} secondary status changed is ignored for {Server} (#{ServerId})",
                        ClientId, connection.DataLink.RemoteEndPointAsString, serverId);
                }
            }
            else
            {
                logger.LogError("Server #{ServerId} has rejected incoming connection from client {ClientId}", serverId,
                    ClientId);
                connectionManager.RemoveServer(serverId);
            }
        }
        catch (TaskCanceledException) when (!connection.DataLink.IsConnected)
        {
            logger.LogError("Connection from client {ClientId} was forcibly closed by server {ServerId}.", ClientId,
                serverId);
        }
        finally
        {
            // Runs on every outcome, so channels built over an earlier connection to this server
            // are not reused after a reconnect.
            ClearCachedChannels(serverId);
        }
    }

    private void ClearCachedChannels(int serverId)
    {
        foreach (var kvp in _channels)
        {
            // TryRemove with the pair removes the entry only while it still holds the same
            // channel.
            if (!kvp.Key.StartsWith(GetChannelKey(serverId, null), StringComparison.Ordinal) ||
                !_channels.TryRemove(kvp)) continue;
            logger.LogDebug("Removed cached channel '{Channel}'.", kvp.Key);
        }
    }

    private async Task<IList<ServiceInstance>> LoadServices(bool force = false, CancellationToken token = default)
    {
        // Serializing loads matters because AdjustConnections changes _previousServices and the
        // connection manager.
        await _semaphore.WaitAsync(token);
        try
        {
            if (!force)
            {
                var cached = await _cache.GetAsync<IList<ServiceInstance>>(CacheKey, token);
                if (cached.HasValue) return cached.Value;
            }

            // A null result counts as an empty list, which makes AdjustConnections remove every
            // previously known server.
            var result = await serviceInstanceRepository.GetServers() ?? [];
            await _cache.SetAsync(CacheKey, result, CacheExpiration, token);
            // Must run before _previousServices is replaced, because it diffs against and consumes
            // the old snapshot.
            AdjustConnections(result);
            _previousServices = result.ToDictionary(item => item.Id, item => item);
            return result;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private void AdjustConnections(IList<ServiceInstance> currentConnections)
    {
        foreach (var serviceInstance in currentConnections)
        {
            // Matched ids leave the snapshot, so after the loop only instances missing from the
            // new list remain in it.
            if (_previousServices.TryGetValue(serviceInstance.Id, out var prev))
            {
                _previousServices.Remove(serviceInstance.Id);
                var curDns = serviceInstance.Dnses;
                var prevDns = prev.Dnses;
                var dnsEquals = AreDnsEqual(curDns, prevDns);
                // Unchanged endpoints keep the server registered; changed ones remove it and fall
                // through to re-add it with the new host and port pairs.
                if (dnsEquals) continue;

                connectionManager?.RemoveServer(serviceInstance.Id);
            }

            const string locationServerName = "LocationServer";
            var locationServerNameWithId = $"{locationServerName}{serviceInstance.Id}";
            var dnsNameAndPort = serviceInstance.Dnses.Select(x => (x.HostName, x.Port));

            // A hosting location server does not add its own instance, so it never connects to
            // itself.
            if (!IsCurrentLocationServer(serviceInstance.Id))
            {
                connectionManager?.AddServer(serviceInstance.Id, locationServerNameWithId, dnsNameAndPort);
            }
        }

        // These instances vanished from the repository, so their servers are dropped.
        foreach (var id in _previousServices.Keys)
        {
            connectionManager?.RemoveServer(id);
        }
    }

    /// <summary>
    /// Compares host and port pairs as sets, treating null as empty; e.g. [(a,80),(b,81)] equals
    /// [(b,81),(a,80),(a,80)].
    /// </summary>
    private static bool AreDnsEqual(IEnumerable<ServiceInstanceDns>? left, IEnumerable<ServiceInstanceDns>? right)
    {
        var leftHash = (left ?? [])
            .Select(dns => (dns.HostName, dns.Port))
            .ToHashSet();
        var rightHash = (right ?? [])
            .Select(dns => (dns.HostName, dns.Port))
            .ToHashSet();

        // Order is not important when comparing the lists
        return leftHash.SetEquals(rightHash);
    }

    /// <summary>
    /// Only the semaphore is released here; event handlers are detached in StopAsync.
    /// </summary>
    void IDisposable.Dispose() => _semaphore.Dispose();
}
