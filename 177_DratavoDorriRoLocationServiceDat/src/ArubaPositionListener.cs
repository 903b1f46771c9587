/*
 * Keeps one streaming connection open per Aruba data provider and pumps all of them from a single
 * hosted-service loop. ExecuteAsync loads the providers, opens connections, and waits on an array
 * holding each connection's receive task plus a shared signalling task; when a receive completes,
 * that connection's next receive replaces it. Handle applies data-provider create, update and
 * delete events to the connection list and completes the signalling task, which makes the loop
 * rebuild its task array. StopAsync closes every connection, and CheckConnection reports the state
 * of one provider's connection. The connection list is shared across threads and guarded by
 * _syncRoot.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Connections;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position;

internal class ArubaPositionListener : BackgroundService, IEventHandler<DataProviderEvent>, IConnectionChecker
{
    private readonly IDataProviderRepository _dataProviderRepository;
    private readonly IArubaConnectionFactory _connectionFactory;
    private readonly ILogger<ArubaPositionListener> _logger;
    /// <summary>
    /// Guarded by _syncRoot in every path, because
    /// Handle and CheckConnection run on other threads.
    /// </summary>
    internal List<IArubaConnection> Connections = new();
    /// <summary>
    /// Tasks the loop waits on: one pending receive per connection plus _signallingSource.Task;
    /// rebuilt by ResetConnectionTasks and updated slot by slot in ExecuteAsync.
    /// </summary>
    private Task<IArubaConnection>[] _connectionTasks = [];

    /// <summary>
    /// Handle completes this with a changed connection, and stopping cancels it; the loop swaps in
    /// a fresh source after each completion, so it fires at most once per rebuild.
    /// </summary>
    private TaskCompletionSource<IArubaConnection> _signallingSource = new();
    private readonly object _syncRoot = new();

    public ArubaPositionListener(
        IDataProviderRepository dataProviderRepository,
        IArubaConnectionFactory connectionFactory,
        ILogger<ArubaPositionListener> logger)
    {
        _dataProviderRepository = dataProviderRepository;
        _connectionFactory = connectionFactory;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Starting Aruba position listener.");
        var providers = await _dataProviderRepository.GetByProviderType(DataProviderType.Aruba, stoppingToken);
        lock (_syncRoot)
        {
            // Skips providers that already have a connection, since Handle may have added them
            // while the repository call was awaited, and drops opened connections whose host is
            // empty.
            Connections.AddRange(providers
                .Where(p => Connections.All(c => c.DataProvider.Id != p.Id))
                .Select(_connectionFactory.Open)
                .Where(c => !string.IsNullOrEmpty(c.Host))
                .ToList());
        }
        ResetConnectionTasks(stoppingToken);

        // Cancelling the signal on stop wakes Task.WhenAny below, which otherwise waits on
        // receives that may never finish, and leads to the return.
        stoppingToken.Register(() => _signallingSource.TrySetCanceled(stoppingToken));

        while (!stoppingToken.IsCancellationRequested)
        {
            await Task.WhenAny(_connectionTasks);

            if (_signallingSource.Task.IsCompleted)
            {
                if (_signallingSource.Task.IsCanceled)
                {
                    return;
                }

                // The new source is created before the rebuild so that the array holds a pending
                // signal rather than the completed one.
                _signallingSource = new();
                ResetConnectionTasks(stoppingToken);
                continue;
            }

            for (var index = 0; index < _connectionTasks.Length; ++index)
            {
                var connectionTask = _connectionTasks[index];

                // Slots holding the signal, including those parked by GetNextTask after a fault,
                // are left for the next rebuild.
                if (connectionTask == _signallingSource.Task)
                {
                    continue;
                }

                _connectionTasks[index] = GetNextTask(connectionTask, stoppingToken);
            }
        }
    }

    public async Task Handle(DataProviderEvent eventToHandle, CancellationToken cancellationToken)
    {
        IArubaConnection? changedConnection = null;

        // Only Create, Update and Delete change connections; other event types leave
        // changedConnection null and send no signal.
        switch (eventToHandle.Type)
        {
            case CrudEventType.Create:
            case CrudEventType.Update:
                changedConnection = await OnDataProvidersUpdated(eventToHandle.DataProviderIds, cancellationToken);
                break;

            case CrudEventType.Delete:
                changedConnection = await OnDataProvidersDeleted(eventToHandle.DataProviderIds, cancellationToken);
                break;
        }

        if (changedConnection != null)
        {
            // An already completed signal, not yet replaced by the loop, is left as is.
            _signallingSource.TrySetResult(changedConnection);
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // Closing gets its own 5-second budget, independent of the host's token.
        using var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));

        List<Task> connections;

        lock (_syncRoot)
        {
            // Close starts under the lock but is awaited outside it, so Handle and CheckConnection
            // are not blocked; base.StopAsync, which stops ExecuteAsync, runs only after every
            // close finishes.
            connections = Connections.Select(c => c.Close(tokenSource.Token)).ToList();
        }

        await Task.WhenAll(connections);
        await base.StopAsync(cancellationToken);
    }

    public ConnectionStatus CheckConnection(Guid dataProviderId)
    {
        IArubaConnection? connection;

        lock (_syncRoot)
        {
            connection = Connections.Find(x => x.DataProvider.Id == dataProviderId);
        }

        if (connection != null)
        {
            // Status is read outside the lock; any state other than Connected, like an unknown
            // provider, yields the same Disconnected reason key.
            var status = connection.GetConnectionStatus();
            return status == Status.Connected
                ? ConnectionStatus.Connected(dataProviderId)
                : ConnectionStatus.Disconnected(dataProviderId, "ls_Aruba_InvalidStreamingCredentials");
        }

        _logger.LogError("Could not find ArubaConnection for DataProvider: {DataProviderId}", dataProviderId);
        return ConnectionStatus.Disconnected(dataProviderId, "ls_Aruba_InvalidStreamingCredentials");
    }

    private Task<IArubaConnection> GetNextTask(Task<IArubaConnection> connectionTask, CancellationToken stoppingToken)
    {
        // A successful receive starts that connection's next receive; a faulted one is parked on
        // the signal task until the next rebuild; a still running task is kept.
        if (connectionTask.IsCompletedSuccessfully) return connectionTask.Result.ReceiveNext(stoppingToken);
        if (connectionTask.IsFaulted) return _signallingSource.Task;

        return connectionTask;
    }

    /// <summary>
    /// Keeps the Aruba providers among the fetched ones and, under the lock, replaces each
    /// connection whose token or host changed and opens connections for new providers; providers
    /// with an empty host are skipped and any existing connection stays. Old connections close
    /// after the lock is released. Returns the last connection opened, or null, which only serves
    /// as Handle's signal. Example: for ids A and B, where only B's host changed, A is skipped, B's
    /// old connection is closed and B's new one is returned.
    /// </summary>
    private async Task<IArubaConnection?> OnDataProvidersUpdated(Guid[] dataProviderIds, CancellationToken token)
    {
        var providers = await _dataProviderRepository.GetByIds(dataProviderIds, token);

        var dataProviders = providers
            .Where(d => d.DataProviderType == DataProviderType.Aruba)
            .ToList();

        List<IArubaConnection> closingConnections = new();
        IArubaConnection? createdConnection = null;
        lock (_syncRoot)
        {
            foreach (var dataProvider in dataProviders)
            {
                if (string.IsNullOrEmpty(dataProvider.GetHost(_logger)))
                {
                    continue;
                }

                var existing = Connections.FirstOrDefault(c => c.DataProvider.Id == dataProvider.Id);

                if (existing != null)
                {
                    if (!Affected(existing, dataProvider))
                    {
                        _logger.LogDebug("Data Provider {DataProviderId} update does not affect Aruba connection.",
                                         dataProvider.Id);
                        continue;
                    }

                    Connections.Remove(existing);
                    closingConnections.Add(existing);
                }

                createdConnection = _connectionFactory.Open(dataProvider);
                Connections.Add(createdConnection);
            }
        }

        if (closingConnections.Count > 0)
        {
            await Task.WhenAll(closingConnections.Select(c => c.Close(token)));
        }

        return createdConnection;
    }

    /// <summary>
    /// Removes the given ids' connections under the lock and closes them outside it; unknown ids
    /// are ignored. The first closed connection is returned only so that Handle signals; null means
    /// nothing was removed and no rebuild happens.
    /// </summary>
    private async Task<IArubaConnection?> OnDataProvidersDeleted(Guid[] dataProviderIds, CancellationToken token)
    {
        List<IArubaConnection> closingConnections = new();

        lock (_syncRoot)
        {
            foreach (var dataProviderId in dataProviderIds)
            {
                var oldConnection = Connections.FirstOrDefault(c => c.DataProvider.Id == dataProviderId);

                if (oldConnection != null)
                {
                    closingConnections.Add(oldConnection);
                    Connections.Remove(oldConnection);
                }
            }
        }

        if (closingConnections.Count > 0)
        {
            await Task.WhenAll(closingConnections.Select(c => c.Close(token)));
        }

        return closingConnections.FirstOrDefault();
    }

    private bool Affected(IArubaConnection connection, DataProvider dataProvider)
    {
        var typeSame = connection.DataProvider.GetToken() == dataProvider.GetToken();
        var hostSame = connection.Host == dataProvider.GetHost(_logger);

        // A connection is reopened when the provider's token or its host differs from what the
        // connection was opened with.
        return !typeSame || !hostSame;
    }

    private void ResetConnectionTasks(CancellationToken stoppingToken)
    {
        lock (_syncRoot)
        {
            // Reuses a connection's Current task when it has one and otherwise starts a receive;
            // Union appends the signal task once and drops repeated task references.
            _connectionTasks = Connections.Select(c => c.Current ?? c.ReceiveNext(stoppingToken))
                                          .Union(new Task<IArubaConnection>[] { _signallingSource.Task }).ToArray();
        }
    }
}
