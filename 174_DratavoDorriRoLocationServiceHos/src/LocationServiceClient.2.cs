/*
 * Gives callers a service instance, either resolved from the local dependency container when this
 * process hosts the chosen location server, or as a remote channel over a connection held by the
 * connection manager. Startup subscribes to connect and disconnect events, starts the manager,
 * loads servers from the repository, then releases GetService calls waiting on the start signal.
 * Remote channels are cached per server and service type; a server's cached channels are dropped
 * when it connects, or when a lookup finds its connection missing or down. Connection changes are
 * published through IsConnected and OnServiceConnectionChanged.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Hosting.Client.Comm;
using System.Collections.Concurrent;

namespace Dratavo.DorriRo.LocationService.Hosting.Client;

internal class LocationServiceClient(
    IServerConnectionManager connectionManager,
    IServiceInstanceRepository serviceInstanceRepository,
    ILogger<LocationServiceClient> logger,
    IServerDiscoverer serverDiscoverer,
    IServiceProvider serviceProvider) : ILocationServiceClient, IHostedService
{
    private readonly IServiceInstanceRepository _serviceInstanceRepository = serviceInstanceRepository;

    private readonly ILogger<LocationServiceClient> _logger = logger;
    private readonly IServiceProvider _serviceProvider = serviceProvider;
    private readonly IServerConnectionManager _connectionManager = connectionManager;
    /// <summary>
    /// Identity sent to each server on registration; the random Guid makes every instance distinct,
    /// while type and id describe the hosting process.
    /// </summary>
    public LocationServiceClientId ClientId { get; } = new(
        Guid.NewGuid(),
        serverDiscoverer.ServerType,
        serverDiscoverer.ServerId);

    /// <summary>
    /// Completed only after AddServers has filled _serverIds, so GetService never reads the set
    /// before startup fills it.
    /// </summary>
    private readonly TaskCompletionSource _startFlag = new(false);
    /// <summary>
    /// Keys have the form "serverId_FullTypeName", e.g. "3_Namespace.IFoo".
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _channels = new();
    private readonly HashSet<int> _serverIds = [];

    public async Task<TService?> GetService<TService>(Guid locationId)
        where TService : class
    {
        await _startFlag.Task;
        // The first id in the set is used; locationId plays no part in the choice.
        var serverId = _serverIds.FirstOrDefault();
        if (IsCurrentLocationServer(serverId))
        {
            return (TService?)_serviceProvider.GetService(typeof(TService));
        }

        var connection = _connectionManager.GetConnection(serverId);
        if (connection is null or {DataLink.IsConnected: false})
        {
            // Drops stale channels so a call after reconnection builds fresh ones.
            ClearCachedChannels(serverId);
            return default;
        }

        var channelKey = GetChannelKey(serverId, typeof(TService));
        if (!_channels.TryGetValue(channelKey, out var channel))
        {
            channel = ServiceChannelFactory.CreateChannel<TService>(connection, false);
            // If a concurrent caller cached a channel for this key first, TryAdd fails and this
            // call returns its own uncached channel.
            if (_channels.TryAdd(channelKey, channel))
            {
                _logger.LogDebug("Cached channel '{Channel}'.", channelKey);
            }
        }

        return (TService)channel;
    }

    public bool IsConnected { get; private set; }

    public event EventHandler<bool>? OnServiceConnectionChanged;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Starting location service client {ClientId}.", ClientId);
        _connectionManager.OnConnected += OnConnected;
        _connectionManager.OnDisconnected += OnDisconnected;
        // Handlers are attached before Start so connect events raised during start are not missed.
        _connectionManager.Start();
        await AddServers();
        // TrySetResult rather than SetResult, so a repeated start does not throw here.
        _startFlag.TrySetResult();
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _connectionManager.Stop();
        _connectionManager.OnConnected -= OnConnected;
        _connectionManager.OnDisconnected -= OnDisconnected;
        _logger.LogInformation("Location service client {ClientId} stopped.", ClientId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// With a null type the key is just the prefix, e.g. server 3 gives "3_", which
    /// ClearCachedChannels matches against every key of that server.
    /// </summary>
    private static string GetChannelKey(int server, Type? serviceType) => $"{server}_{serviceType?.FullName}";

    private async Task AddServers()
    {
        var serviceInstances = await _serviceInstanceRepository.GetServers();
        foreach (var serviceInstance in serviceInstances)
        {
            var serverName = "LocationServer" + serviceInstance.Id;
            var dnses = serviceInstance.Dnses.Select(x => (x.HostName, x.Port));
            _serverIds.Add(serviceInstance.Id);
            // The hosting location server is recorded in _serverIds but not connected to, as
            // GetService resolves its services locally.
            if (!IsCurrentLocationServer(serviceInstance.Id))
            {
                _connectionManager.AddServer(serviceInstance.Id, serverName, dnses);
            }
        }
    }

    private bool IsCurrentLocationServer(int serverId) =>
        ClientId.HostingServerType == ServerType.Location
        && ClientId.HostingServerId == serverId;

    private void OnDisconnected(object? sender, ICommConnection connection)
    {
        _logger.LogInformation(
            "Client {ClientId} disconnected from {Server}",
            ClientId,
            connection.DataLink.RemoteEndPointAsString);

        IsConnected = false;
        OnServiceConnectionChanged?.Invoke(this, IsConnected);
    }

    private void OnConnected(object? sender, ICommConnection connection)
    {
        // Registration goes through this channel before any service channel is used on the
        // connection.
        var serviceRouter = ServiceChannelFactory.CreateChannel<IChannelManager>(connection, false);
        var serverId = _connectionManager.GetServerIdByConnection(connection.DataLink);
        try
        {
            if (serviceRouter.Register(ClientId))
            {
                _logger.LogInformation(
                    "Client {ClientId} is now connected to {Server} (#{ServerId})",
                    ClientId,
                    connection.DataLink.RemoteEndPointAsString,
                    serverId);

                IsConnected = true;
                // Marks the connection only after the server accepted registration.
                ClientConnectionVerifier.MarkClientConnection(connection, this);
                OnServiceConnectionChanged?.Invoke(this, IsConnected);
            }
            else
            {
                _logger.LogError(
                    "Server #{ServerId} has rejected incoming connection from client {ClientId}",
                    serverId,
                    ClientId);

                // A rejecting server is removed from the manager; IsConnected keeps its previous
                // value.
                _connectionManager.RemoveServer(serverId);
            }
        }
        catch (TaskCanceledException) when (!connection.DataLink.IsConnected)
        {
            _logger.LogError(
                "Connection from client {ClientId} was forcibly closed by server {ServerId}.",
                ClientId,
                serverId);
        }
        finally
        {
            // Runs on every outcome, so channels cached for this server's previous connection are
            // discarded.
            ClearCachedChannels(serverId);
        }
    }

    private void ClearCachedChannels(int serverId)
    {
        foreach (var channel in _channels)
        {
            // The trailing underscore in the prefix keeps server 1 from matching keys of server
            // 12.
            if (channel.Key.StartsWith(GetChannelKey(serverId, null))
                && _channels.TryRemove(channel))
            {
                _logger.LogDebug("Removed cached channel '{Channel}'.", channel.Key);
            }
        }
    }
}
