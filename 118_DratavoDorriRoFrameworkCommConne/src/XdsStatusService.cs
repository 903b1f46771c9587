/*
 * Runs a background loop that calls CommTracerSettingsManager.Refresh and then waits the interval,
 * five minutes unless one is given, until cancelled. Start launches the loop only if none is
 * running, StopAsync cancels it and awaits it, and DisposeAsync simply calls StopAsync. Refresh
 * errors are logged and the loop carries on.
 */
using log4net;

using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.CommConnections.XdsToXds
{
    public sealed class XdsStatusService : IAsyncDisposable
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(XdsStatusService));
        private readonly TimeSpan _executionInterval;
        private readonly CommTracerSettingsManager _tracerSettingsManager;
        private CancellationTokenSource _cts;
        private Task _executingTask;

        public XdsStatusService(CommTracerSettingsManager tracerSettingsManager, TimeSpan? executionInterval = null)
        {
            _tracerSettingsManager = tracerSettingsManager ?? throw new ArgumentNullException(nameof(tracerSettingsManager));
            _executionInterval = executionInterval ?? TimeSpan.FromMinutes(5);
        }

        public void Start()
        {
            // A second Start while the loop is still running does nothing; once it has ended, or
            // after StopAsync, a new token source and loop replace the old ones.
            if (_cts is not null && !_executingTask.IsCompleted)
            {
                return;
            }

            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            // ExecuteAsync runs synchronously up to its first await, so the first Refresh happens
            // on the caller's thread inside Start.
            _executingTask = ExecuteAsync(_cts.Token);
        }

        public async Task StopAsync()
        {
            if (_cts is null)
            {
                return;
            }

            try
            {
                // Cancelling ends the delay and the loop exits through its break; a cancellation
                // that still escapes the task is swallowed by the catch below.
                await _cts.CancelAsync();
                await _executingTask.ConfigureAwait(false);

            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Resetting to null and a completed task lets Start create a fresh loop, and makes
                // a repeated StopAsync return at once.
                _cts.Dispose();
                _cts = null;
                _executingTask = Task.CompletedTask;
            }
        }

        private async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            _logger.InfoFormat("{0} starting at {1}", GetType().Name, DateTimeOffset.Now);

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    _tracerSettingsManager.Refresh();
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                }
                try
                {
                    // Cancellation during the wait breaks out of the loop instead of faulting the
                    // task.
                    await Task.Delay(_executionInterval, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }

            _logger.InfoFormat("{0} stopping at {1}", GetType().Name, DateTimeOffset.Now);
        }

        public async ValueTask DisposeAsync()
        {
            await StopAsync();
        }
    }
}
