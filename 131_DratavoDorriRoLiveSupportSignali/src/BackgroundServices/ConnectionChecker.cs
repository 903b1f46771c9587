/*
 * Runs a hosted loop that repeatedly fetches inactive connections from the repository, probes each
 * one and removes dead ones through the connection manager. The interval, strategy and batch size
 * come from ConnectionConfiguration, read once at construction. The strategy picks one of three
 * checkers: all probes at once, probes started one at a time and spread across the interval, or
 * probes in fixed-size batches. Every checker sends each connection through IsAlive, which does
 * the removal, and counts results with Interlocked because the probes run concurrently. After an
 * initial wait the loop repeats until the host's token is cancelled, pausing one interval when
 * nothing is inactive or after an error.
 */
using System.ComponentModel;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Tracing;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.BackgroundServices;

public class ConnectionChecker(
    ILogger<ConnectionChecker> logger,
    IConnectionManager connectionManager,
    IOptions<ConnectionConfiguration> webSocketConnectionConfig,
    IConnectionRepository connectionRepository) : BackgroundService
{
    /// <summary>
    /// Fallback interval in seconds, used when KeepAliveIntervalInSec is missing or not positive.
    /// </summary>
    private const int DefaultCheckInterval = 180;
    private readonly ILogger<ConnectionChecker> _logger = logger;
    private readonly IConnectionManager _connectionManager = connectionManager;
    /// <summary>
    /// The options value is taken once, so every cycle uses the same interval, strategy and batch
    /// size.
    /// </summary>
    private readonly ConnectionConfiguration _options = webSocketConnectionConfig.Value;
    private readonly IConnectionRepository _connectionRepository = connectionRepository;

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        var delayTime = GetDelayTime();
        var connectionCheckerType = _options.ConnectionCheckerType;
        // The strategy is checked before the first delay, so an undefined value faults
        // ExecuteAsync at startup rather than one interval later.
        if (!Enum.IsDefined(typeof(ConnectionCheckerType), connectionCheckerType))
        {
            throw new InvalidEnumArgumentException(nameof(connectionCheckerType), (int)connectionCheckerType, typeof(ConnectionCheckerType));
        }

        _logger.LogDebug(
            "Awaiting delay time {DelayTime} to run connections keep-alive. Running type: {ConnectionCheckerType}",
            delayTime,
            connectionCheckerType);

        // This first wait is outside the try, so cancellation here throws straight out of
        // ExecuteAsync.
        await Task.Delay(delayTime, cancellationToken);
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // ToList takes one fixed snapshot, so the count and the chosen checker work on the
                // same set without querying the repository again.
                var inactiveConnections = _connectionRepository.GetInactiveConnections().ToList();
                var total = inactiveConnections.Count;
                // When nothing is inactive, the loop sleeps one interval and skips the event and
                // the strategy switch.
                if (total == 0)
                {
                    _logger.LogDebug(
                        "Total inactive connection was 0. Awaiting delay time {DelayTime} to run connections keep-alive.",
                        delayTime);

                    await Task.Delay(delayTime, cancellationToken);
                    continue;
                }

                SignalingEvents.ConnectionCheckerRun();
                _logger.LogDebug("Starting Connection Check: Total: {Total}", total);

                switch (connectionCheckerType)
                {
                    case ConnectionCheckerType.SimpleSelect:
                        await ConcurrentConnectionChecker(inactiveConnections, delayTime, cancellationToken);
                        break;
                    case ConnectionCheckerType.ConcurrentSelect:
                        // Spreads the probe starts over one interval, for example 180000 ms and
                        // 600 connections give 300 ms between starts. Integer division can reach 0
                        // for very large totals, so it is clamped to at least 1 ms.
                        var concurrentDelayTime = Math.Max((int)delayTime.TotalMilliseconds / total, 1);
                        await DistributedConnectionChecker(inactiveConnections, concurrentDelayTime, cancellationToken);
                        break;
                    case ConnectionCheckerType.BatchingSelect:
                        // Batch size falls back to 1000 when BatchingCount is unset or zero.
                        var batches = _options.BatchingCount is null or 0 ? 1000 : _options.BatchingCount.Value;
                        await BatchesConnectionChecker(inactiveConnections, batches, delayTime, cancellationToken);
                        break;
                    default:
                        throw new InvalidEnumArgumentException(nameof(connectionCheckerType), (int)connectionCheckerType, typeof(ConnectionCheckerType));
                }
            }
            catch (TaskCanceledException)
            {
                // no-op
            }
            catch (Exception ex)
            {
                // The wait after logging keeps a persistent error from spinning the loop. A
                // cancellation during this wait is not caught and ends ExecuteAsync.
                _logger.LogError("Error while checking connections: {Ex}", ex);
                await Task.Delay(delayTime, cancellationToken);
            }
        }
    }

    /// <summary>
    /// It runs concurrent connection checker for all connections.
    /// It awaits for all concurrent checkers to finish or cancel and then waits for delay time to start again.
    /// </summary>
    private async Task ConcurrentConnectionChecker(IReadOnlyCollection<ISignalingConnection> connections, TimeSpan delayTime, CancellationToken cancellationToken)
    {
        // Counters are shared by the concurrent continuations, hence the Interlocked increments
        // below.
        int total = connections.Count, connectedNo = 0, disconnectedNo = 0;

        await Task.WhenAll(connections.Select(c =>
            {
                return IsAlive(c).ContinueWith(isAlive =>
                {
                    // Result is read only after IsAlive has completed. IsAlive swallows its own
                    // exceptions, so a failing probe is counted as disconnected.
                    return isAlive.Result ? Interlocked.Increment(ref connectedNo) : Interlocked.Increment(ref disconnectedNo);
                }, cancellationToken);
            }))
            .ConfigureAwait(false);

        _logger.LogDebug(
            "{MethodName} Finished Connection Check: Total: {Total} - Connected: {ConnectedNo} - disconnected: {DisconnectedNo}",
            nameof(ConcurrentConnectionChecker),
            total,
            connectedNo,
            disconnectedNo);

        // Wait desired time for next checker
        await Task.Delay(delayTime, cancellationToken);
    }

    /// <summary>
    /// It starts a connection checker for each connection, spacing their starts by the delay time,
    /// and then awaits for all of them to finish.
    /// </summary>
    private async Task DistributedConnectionChecker(IReadOnlyCollection<ISignalingConnection> connections, int delayTime, CancellationToken cancellationToken)
    {
        var tasks = new List<Task>();
        var total = connections.Count;
        var connectedNo = 0;
        var disconnectedNo = 0;
        foreach (var connection in connections)
        {
            // Each probe runs on the thread pool without being awaited here, so later probes can
            // start while earlier ones are still running.
            tasks.Add(Task.Run(async () =>
            {
                if (await IsAlive(connection))
                {
                    Interlocked.Increment(ref connectedNo);
                }
                else
                {
                    Interlocked.Increment(ref disconnectedNo);
                }
            }, cancellationToken));

            // The pause comes after queuing each probe, so the last pause also falls before
            // WhenAll. This checker has no extra delay at the end because the spacing already
            // spans about one interval.
            await Task.Delay(delayTime, cancellationToken);
        }

        // The final counts are logged only after every started probe has finished.
        await Task.WhenAll(tasks).ConfigureAwait(false);

        _logger.LogDebug(
            "{MethodName} Finished Connection Check: Total: {Total} - Connected: {ConnectedNo} - disconnected: {DisconnectedNo}",
            nameof(DistributedConnectionChecker),
            total,
            connectedNo,
            disconnectedNo);
    }

    /// <summary>
    /// It runs concurrent connection checker for all connections in batches.
    /// It awaits for all concurrent checkers to finish or cancel and then waits for delay time to start again.
    /// </summary>
    private async Task BatchesConnectionChecker(IReadOnlyCollection<ISignalingConnection> connections, int batches, TimeSpan delayTime, CancellationToken cancellationToken)
    {
        var total = connections.Count;
        var connectedNo = 0;
        var disconnectedNo = 0;
        // Ceiling division, for example 2500 connections in batches of 1000 give 2499 / 1000 + 1 =
        // 3 batches. The caller never passes an empty list, because a total of 0 is skipped
        // earlier.
        var totalBatches = (total - 1) / batches + 1;
        for (int i = 0; i < totalBatches; i++)
        {
            // Each batch is awaited before the next is built, so at most the batch size of probes
            // are in flight. Skip and Take re-enumerate the list from the start for every batch.
            await Task.WhenAll(connections
                .Skip(i * batches).Take(batches)
                .Select(c =>
                {
                    return IsAlive(c).ContinueWith(isAlive =>
                    {
                        return isAlive.Result ? Interlocked.Increment(ref connectedNo) : Interlocked.Increment(ref disconnectedNo);
                    }, cancellationToken);
                }))
                .ConfigureAwait(false);
        }

        _logger.LogDebug(
            "{MethodName} Finished Connection Check: Total: {Total} - Connected: {ConnectedNo} - disconnected: {DisconnectedNo}",
            nameof(BatchesConnectionChecker),
            total,
            connectedNo,
            disconnectedNo);

        await Task.Delay(delayTime, cancellationToken);
    }

    private TimeSpan GetDelayTime()
    {
        var delay = _options.KeepAliveIntervalInSec ?? DefaultCheckInterval;
        // A zero or negative configured value also falls back to the default, not just a missing
        // one.
        if (_options.KeepAliveIntervalInSec is null || _options.KeepAliveIntervalInSec <= 0)
        {
            delay = DefaultCheckInterval;
        }

        return TimeSpan.FromSeconds(delay);
    }

    private async Task<bool> IsAlive(ISignalingConnection connection)
    {
        try
        {
            var isAlive = await connection.IsAlive();
            // A connection that reports not alive is handed to the manager for removal whether or
            // not it is already closed.
            if (!isAlive)
            {
                // The closed-by-manager event and the log entry are recorded only when the
                // connection was still open.
                if (!connection.IsClosed)
                {
                    SignalingEvents.WebSocketConnectionClosedByManager();
                    _logger.LogDebug("Removing connection by connection ID: {ConnectionId}", connection.ConnectionId);
                }

                await _connectionManager.RemoveConnection(connection, false);
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            // A probe that throws is reported as dead but is not removed here, so it can show up
            // again as inactive in the next cycle.
            _logger.LogDebug("Error while checking connection ({ConnectionId}-{UserId} {Ex}", connection.ConnectionId, connection.UserId, ex);
            return false;
        }
    }
}
