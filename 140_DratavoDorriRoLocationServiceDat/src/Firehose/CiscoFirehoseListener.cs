/*
 * Keeps one Firehose connection per Cisco data provider, driven by a hosted background loop and by
 * data provider CRUD events. ExecuteAsync starts a connection task for each provider with Firehose
 * credentials and waits on those tasks plus one task that drains the update channel. Handle closes
 * connections for deleted or unconfigured providers and queues providers that need a new
 * connection into the channel, which the loop turns into connection tasks. Both sides share the
 * connection dictionary keyed by provider id.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;

using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;

internal class CiscoFirehoseListener : BackgroundService, IEventHandler<DataProviderEvent>
{
    private readonly IDataProviderRepository _dataProviderRepository;
    private readonly ICiscoFirehoseConnectionFactory _connectionFactory;
    /// <summary>
    /// Holds the connection currently accepted for each provider id. Entries are written through
    /// TryAddOrReplace and removed by TryCloseConnection.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ICiscoFirehoseConnection> _connections = new();
    /// <summary>
    /// Not readonly because the OnChange callback swaps in new settings, so later retries use the
    /// current delay.
    /// </summary>
    private FirehoseSettings _settings;
    private readonly ILogger<CiscoFirehoseListener> _logger;

    /// <summary>
    /// Carries providers from Handle to the background loop. The public constructor creates it
    /// unbounded, so writes there do not wait for the loop.
    /// </summary>
    private readonly Channel<DataProvider> _updateChannel;

    public CiscoFirehoseListener(
        IDataProviderRepository dataProviderRepository,
        ICiscoFirehoseConnectionFactory connectionFactory,
        IOptionsMonitor<FirehoseSettings> settings,
        ILogger<CiscoFirehoseListener> logger
    )
        : this(dataProviderRepository, connectionFactory, settings, logger, Channel.CreateUnbounded<DataProvider>())
    {
    }

    internal CiscoFirehoseListener(
        IDataProviderRepository dataProviderRepository,
        ICiscoFirehoseConnectionFactory connectionFactory,
        IOptionsMonitor<FirehoseSettings> settings,
        ILogger<CiscoFirehoseListener> logger,
        Channel<DataProvider> updateChannel
    )
    {
        _dataProviderRepository = dataProviderRepository;
        _connectionFactory = connectionFactory;
        _settings = settings.CurrentValue;
        settings.OnChange(s => _settings = s);
        _logger = logger;

        _updateChannel = updateChannel;
    }

    /// <summary>
    /// Each connection task yields its provider when it should be reconnected, or nothing
    /// otherwise. The channel task yields the providers queued by Handle. The first task to finish
    /// is replaced by fresh connection tasks for the providers it returned. Example: with tasks A,
    /// B and channel task C, if A ends while its connection is still active, the set becomes B, C
    /// and a new task A'.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var dataProviders = await _dataProviderRepository.GetByProviderType(DataProviderType.Cisco, stoppingToken);
        var newProvidersTask = GetChangedProviders(stoppingToken);
        var tasks =
            dataProviders
                .Where(IsFirehoseConfigured)
                .Select(dataProvider => ConnectDataProvider(dataProvider, stoppingToken))
                .Union([newProvidersTask]).ToArray();

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var completed = await Task.WhenAny(tasks);
                var newTasks = tasks.Except([completed]);

                // The channel task is recreated each time it completes, so later updates keep
                // being picked up.
                if (completed == newProvidersTask)
                {
                    newProvidersTask = GetChangedProviders(stoppingToken);
                    newTasks = newTasks.Union([newProvidersTask]);
                }

                // The finished task is dropped before its result is read, so a faulted task is not
                // awaited again.
                tasks = newTasks.ToArray();
                // Reading Result rethrows a faulted task's exception. The catch below logs it and
                // the loop goes on with the remaining tasks.
                tasks = tasks.Union(completed.Result.Select(d => ConnectDataProvider(d, stoppingToken))).ToArray();
            }
            catch (OperationCanceledException oce) when (stoppingToken.IsCancellationRequested)
            {
                _logger.LogDebug(oce, "Cisco Firehose Listener is stopping");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Cisco Firehose Listener");
            }
        }

        _logger.LogInformation("Cisco Firehose Listener exited");
    }

    /// <summary>
    /// Connections are disposed before the base stop cancels the stopping token and waits for
    /// ExecuteAsync.
    /// </summary>
    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        await Task.WhenAll(_connections.Values.Select(c => c.DisposeAsync().AsTask()));
        await base.StopAsync(cancellationToken);
    }

    public async Task Handle(DataProviderEvent eventToHandle, CancellationToken cancellationToken)
    {
        switch (eventToHandle.Type)
        {
            case CrudEventType.Create or CrudEventType.Update:
                await HandleUpdate(eventToHandle, cancellationToken);
                break;
            case CrudEventType.Delete:
                await HandleDelete(eventToHandle);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(eventToHandle), "Unknown CrudEventType value");
        }
    }

    /// <summary>
    /// Returns the provider when its connection should be restarted, which is when StartAsync ended
    /// by returning or throwing while the connection is still active. A rejected or inactive
    /// connection returns an empty list, which ends that provider's task chain.
    /// </summary>
    private async Task<ICollection<DataProvider>> ConnectDataProvider(
        DataProvider dataProvider,
        CancellationToken stoppingToken)
    {
        await using var connection = _connectionFactory.Create(dataProvider);
        if (!await TryAddOrReplace(connection))
        {
            return [];
        }

        try
        {
            _logger.LogInformation("Starting Cisco Firehose connection for {DataProviderName} ({DataProviderId}).", dataProvider.Name, dataProvider.Id);
            await connection.StartAsync(stoppingToken);
            _logger.LogDebug(
                "Finished receiving Cisco Firehose events for data provider {DataProviderId}.",
                dataProvider.Id
            );
        }
        catch (Exception e)
        {
            // An error on an active connection while the service is not stopping is treated as
            // transient. It is logged, and the retry delay runs if it is positive before the
            // provider is returned for reconnect.
            if (connection.IsActive && !stoppingToken.IsCancellationRequested)
            {
                _logger.LogError(e, "Error while receiving Cisco Firehose events for data provider {DataProviderId}.", dataProvider.Id);

                if (_settings.RetryDelayMilliseconds > 0)
                {
                    await Task.Delay(_settings.RetryDelayMilliseconds, stoppingToken);
                }
            }
            else
            {
                _logger.LogInformation(e, "Stopping Cisco Firehose connection for {DataProviderName} ({DataProviderId}).", dataProvider.Name, dataProvider.Id);
            }
        }

        return connection.IsActive ? [dataProvider] : [];
    }

    /// <summary>
    /// Stores the new connection unless a still-active one with a later ModifiedDate already
    /// exists, in which case it returns false. Otherwise the replaced connection is disposed if it
    /// was active, and the method returns true. When there is no entry, the add delegate runs and
    /// obsolete stays null.
    /// </summary>
    private async Task<bool> TryAddOrReplace(ICiscoFirehoseConnection connection)
    {
        ICiscoFirehoseConnection? obsolete = null;
        _connections.AddOrUpdate(
            connection.DataProvider.Id,
            _ => connection,
            (_, existing) => GetActualConection(existing, connection, out obsolete)
        );

        if (connection == obsolete)
        {
            _logger.LogDebug("There is already opened Cisco Firehose connection for {DataProviderId}, will not reconnect.", connection.DataProvider.Id);
            return false;
        }

        if (obsolete?.IsActive ?? false)
        {
            _logger.LogDebug("Detected obsolete Cisco Firehose connection for {DataProviderId}, will reconnect.", connection.DataProvider.Id);
            await obsolete.DisposeAsync();
        }

        return true;
    }

    /// <summary>
    /// Keeps the previous connection only if it is active and its provider is strictly newer, so
    /// equal dates favour the new connection. The losing connection comes back through obsolete.
    /// </summary>
    private static ICiscoFirehoseConnection GetActualConection(
        ICiscoFirehoseConnection previous,
        ICiscoFirehoseConnection current,
        out ICiscoFirehoseConnection? obsolete
    )
    {
        if (previous.IsActive && previous.DataProvider.ModifiedDate > current.DataProvider.ModifiedDate)
        {
            obsolete = current;
            return previous;
        }

        obsolete = previous;
        return current;
    }

    private async Task HandleDelete(DataProviderEvent deleteEvent)
    {
        foreach (var id in deleteEvent.DataProviderIds)
        {
            await TryCloseConnection(id);
        }
    }

    /// <summary>
    /// Each provider is closed if it lost its Firehose configuration. It is left alone if it has a
    /// connection with the same key and secret. Otherwise it is closed and queued for the loop to
    /// reconnect.
    /// </summary>
    private async Task HandleUpdate(DataProviderEvent updateEvent, CancellationToken cancellationToken)
    {
        var changedDataProviders = await _dataProviderRepository.GetByIds(updateEvent.DataProviderIds, cancellationToken);

        foreach (var dataProvider in changedDataProviders)
        {
            if (!IsFirehoseConfigured(dataProvider))
            {
                await TryCloseConnection(dataProvider.Id);
                continue;
            }

            // A provider without a current connection skips the credential comparison and is
            // always queued.
            if (_connections.TryGetValue(dataProvider.Id, out var connection) &&
                !ShouldReconnect(dataProvider, connection.DataProvider))
            {
                continue;
            }

            await TryCloseConnection(dataProvider.Id);

            await _updateChannel.Writer.WriteAsync(dataProvider, cancellationToken);
        }
    }

    private async Task TryCloseConnection(Guid dataProviderId)
    {
        if (_connections.TryRemove(dataProviderId, out var connection))
        {
            await connection.DisposeAsync();
        }
    }

    /// <summary>
    /// Waits until at least one item is available, then drains everything queued, so a burst of
    /// updates becomes one batch.
    /// </summary>
    private async Task<ICollection<DataProvider>> GetChangedProviders(CancellationToken stoppingToken)
    {
        await _updateChannel.Reader.WaitToReadAsync(stoppingToken);

        var changedProviders = new List<DataProvider>();
        while (_updateChannel.Reader.TryRead(out var changedProvider))
        {
            changedProviders.Add(changedProvider);
        }

        return changedProviders;
    }

    /// <summary>
    /// Only the Firehose key and secret decide a reconnect; other provider changes do not.
    /// </summary>
    private static bool ShouldReconnect(DataProvider updated, DataProvider existing)
    {
        var updatedCredential = updated.Credentials[CredentialType.Firehose];
        var existingCredentials = existing.Credentials[CredentialType.Firehose];
        return updatedCredential.Key != existingCredentials.Key || updatedCredential.Secret != existingCredentials.Secret;
    }

    /// <summary>
    /// Requires the Cisco type and a Firehose credential whose Secret is non-null. The key itself
    /// is not checked.
    /// </summary>
    private static bool IsFirehoseConfigured(DataProvider dataProvider)
    {
        return dataProvider.DataProviderType == DataProviderType.Cisco &&
               dataProvider.Credentials.ContainsKey(CredentialType.Firehose) &&
               dataProvider.Credentials[CredentialType.Firehose].Secret != null;
    }
}
