/*
 * Periodically probes every connection the repository reports as inactive, removing any that fail
 * the probe, and keeps doing so until the host stops. ExecuteAsync validates the configured
 * strategy, waits one keep-alive interval, then loops: fetch inactive connections, pick one of
 * three strategies, probe through the shared IsAlive helper, and wait. All three strategies route
 * each probe through IsAlive, which removes dead connections via the connection manager. The
 * strategies differ only in how many probes run at once and where the waiting happens.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Implementation.Tracing;
using System.ComponentModel;

namespace Dratavo.Mellerex.SignalingService.Implementation.BackgroundServices
{
    /// <summary>
    /// Hosted background worker whose interval and strategy come from ConnectionConfiguration, read
    /// once at construction.
    /// </summary>
    public class ConnectionChecker : BackgroundService
    {
        private const int DefaultKeepAliveIntervalInSec = 180; // 3 min

        private readonly ILogger<ConnectionChecker> _logger;
        private readonly IConnectionManager _connectionManager;
        private readonly ConnectionConfiguration _connectionConfiguration;
        private readonly IConnectionRepository _connectionRepository;
        public ConnectionChecker(ILogger<ConnectionChecker> logger, IConnectionManager connectionManager, IOptions<ConnectionConfiguration> webSocketConnectionConfig,
            IConnectionRepository connectionRepository)
        {
            _logger = logger;
            _connectionManager = connectionManager;     
            _connectionConfiguration = webSocketConnectionConfig.Value;
            _connectionRepository = connectionRepository;
        }

        protected async override Task ExecuteAsync(CancellationToken cancellationToken)
        {

            var delayTime = GetDelayTime();
            var connectionCheckerType = _connectionConfiguration.ConnectionCheckerType;
            // Checked before the first wait, so an unknown strategy value makes ExecuteAsync throw
            // at once instead of after a full interval.
            if (!Enum.IsDefined(typeof(ConnectionCheckerType), connectionCheckerType))
            {
                throw new InvalidEnumArgumentException(nameof(connectionCheckerType), (int)connectionCheckerType, typeof(ConnectionCheckerType));
            }

            _logger.LogDebug("Awaiting delay time {DelayTime} to run connections keep-alive. Running type: {ConnectionCheckerType}", delayTime, connectionCheckerType);
            await Task.Delay(delayTime, cancellationToken);

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Materialised with ToList so the count and every strategy see one fixed
                    // snapshot rather than re-querying the repository.
                    var connections = _connectionRepository.GetInactiveConnections().ToList();
                    var totalCount = connections.Count;
                    // Nothing to probe: sleep a full interval and poll again, so an empty
                    // repository does not spin the loop.
                    if(totalCount == 0)
                    {
                        _logger.LogDebug("Total inactive connection was 0. Awaiting delay time {DelayTime} to run connections keep-alive.", delayTime);
                        await Task.Delay(delayTime, cancellationToken);
                        continue;
                    }

                    SignalingEvents.ConnectionCheckerRun();
                    _logger.LogDebug("Starting Connection Check: Total: {Total}", totalCount);

                    switch (connectionCheckerType)
                    {
                        case ConnectionCheckerType.Batches:
                            await BatchesConnectionChecker(connections, delayTime, cancellationToken);
                            break;
                        case ConnectionCheckerType.Distributed:
                            // The cast applies to TotalMilliseconds before the integer division,
                            // giving a per-connection gap in milliseconds that spreads the probes
                            // over about one interval. Example: 180000 ms over 600 connections
                            // gives 300 ms; over 250000 connections it gives 0, raised to 1.
                            var totalIterations = Math.Max((int) delayTime.TotalMilliseconds / totalCount, 1);
                            await DistributedConnectionChecker(connections, totalIterations, cancellationToken);
                            break;
                        case ConnectionCheckerType.Concurrent:
                            // A missing or zero BatchingCount falls back to batches of 1000.
                            var batches = _connectionConfiguration.BatchingCount is null or 0 ? 1000 : _connectionConfiguration.BatchingCount.Value;
                            await ConcurrentConnectionChecker(connections, batches, delayTime, cancellationToken);
                            break;
                        default:
                            throw new InvalidEnumArgumentException(nameof(connectionCheckerType), (int)connectionCheckerType, typeof(ConnectionCheckerType));
                    }
                }
                catch (TaskCanceledException) { }
                catch (Exception ex)
                {
                    _logger.LogError("Error while checking connections: {Ex}", ex);   
                    // Back off a full interval after an unexpected failure so a persistent error
                    // does not loop tightly.
                    await Task.Delay(delayTime, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Starts a probe for every connection at once, waits for all of them, then sleeps one
        /// interval.
        /// </summary>
        private async Task BatchesConnectionChecker(IReadOnlyCollection<ISignalingConnection> connections, TimeSpan delayTime, CancellationToken cancellationToken)
        {
            int totalConnections = connections.Count;
            int connectedNo = 0, disconnectedNo = 0;

            await Task.WhenAll(
                connections.Select(c => 
                    IsAlive(c).ContinueWith(isAlive => 
                    { 
                        // Interlocked is needed because the continuations run concurrently and
                        // share the two counters.
                        return isAlive.Result ? Interlocked.Increment(ref connectedNo) : Interlocked.Increment(ref disconnectedNo); 
                    }, cancellationToken))
            ).ConfigureAwait(false);

            _logger.LogDebug("{MethodName} Finished Connection Check: Total: {Total} - Connected: {ConnectedNo} - disconnected: {DisconnectedNo}", nameof(ConcurrentConnectionChecker), totalConnections, connectedNo, disconnectedNo);
            await Task.Delay(delayTime, cancellationToken);
        }

        /// <summary>
        /// Probes in consecutive groups of at most the given size, finishing each group before
        /// starting the next, then sleeps one interval.
        /// </summary>
        private async Task ConcurrentConnectionChecker(IReadOnlyCollection<ISignalingConnection> connections, int batches, TimeSpan delayTime, CancellationToken cancellationToken)
        {
            int totalConnections = connections.Count;
            int connectedNo = 0, disconnectedNo = 0;

            // Ceiling division; totalConnections is at least 1 here because an empty list never
            // reaches this point. Example: 2500 connections with groups of 1000 gives 2499 / 1000
            // + 1 = 3 passes.
            var totalIterate = (totalConnections - 1) / batches + 1;
            for (int i = 0; i < totalIterate; i++)
            {
                var batch = connections.Skip(i * batches).Take(batches);
                await Task.WhenAll(
                    batch.Select(c => 
                        IsAlive(c).ContinueWith(isAlive => 
                        { 
                            return isAlive.Result ? Interlocked.Increment(ref connectedNo) : Interlocked.Increment(ref disconnectedNo); 
                        }, cancellationToken))
                ).ConfigureAwait(false);
            }

            _logger.LogDebug("{MethodName} Finished Connection Check: Total: {Total} - Connected: {ConnectedNo} - disconnected: {DisconnectedNo}", nameof(BatchesConnectionChecker), totalConnections, connectedNo, disconnectedNo);
            await Task.Delay(delayTime, cancellationToken);
        }


        /// <summary>
        /// Launches one probe at a time with a fixed gap between launches and does not sleep
        /// afterwards, because the gaps already take about one interval.
        /// </summary>
        private async Task DistributedConnectionChecker(IReadOnlyCollection<ISignalingConnection> connections, int delayTimeInMilliSec, CancellationToken cancellationToken)
        {
            int totalConnections = connections.Count;
            int connectedNo = 0, disconnectedNo = 0;
            var tasks = new List<Task>();

            foreach (var connection in connections)
            {
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        var isAlive = await IsAlive(connection);

                        if (isAlive)
                        {
                            Interlocked.Increment(ref connectedNo);
                            return;
                        }
                        Interlocked.Increment(ref disconnectedNo);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogDebug("Error while checking connection ({ConnectionId}-{UserId} {Ex}", connection.ConnectionId, connection.UserId, ex);
                    }
                }, cancellationToken));
                // The gap is taken after every launch, including the last, before the method waits
                // for the outstanding probes.
                await Task.Delay(delayTimeInMilliSec, cancellationToken);
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
            _logger.LogDebug("{MethodName} Finished Connection Check: Total: {Total} - Connected: {ConnectedNo} - disconnected: {DisconnectedNo}", nameof(DistributedConnectionChecker), totalConnections, connectedNo, disconnectedNo);
        }

        private TimeSpan GetDelayTime()
        {
            // A configured value that is null, zero or negative falls back to 180 seconds.
            // Example: -5 gives 180 s, while 60 gives 60 s.
            var delayTimeInSec = _connectionConfiguration.KeepAliveIntervalInSec ?? DefaultKeepAliveIntervalInSec;
            if(_connectionConfiguration.KeepAliveIntervalInSec is null or <= 0)
            {
                delayTimeInSec = DefaultKeepAliveIntervalInSec;
            }
            return TimeSpan.FromSeconds(delayTimeInSec);
        }

        /// <summary>
        /// Returns true only when the connection answers. A connection that answers false is
        /// removed through the connection manager and reported as false. A probe that throws is
        /// logged and also reported as false, without being removed.
        /// </summary>
        private async Task<bool> IsAlive(ISignalingConnection connection)
        {
            try
            {
                bool isConnected = await connection.IsAlive();
                if (!isConnected)
                {
                    // The closed-by-manager event and log are emitted only for connections that
                    // were not already closed, but removal happens either way.
                    if(!connection.IsClosed) 
                    {
                        SignalingEvents.WebSocketConnectionClosedByManager();
                        _logger.LogDebug("Removing connection by connection ID: {ConnectionId}", connection.ConnectionId);
                    }
                    await _connectionManager.RemoveConnection(connection);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Error while checking connection ({ConnectionId}-{UserId} {Ex}", connection.ConnectionId, connection.UserId, ex);
            }
            return false;
        }
    }
}
