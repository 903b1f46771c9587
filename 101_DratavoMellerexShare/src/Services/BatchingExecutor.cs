/*
 * Gathers requests from many callers into batches and runs each batch against SQL Server on one
 * background loop. Execute queues a request with its own TaskCompletionSource in an unbounded
 * channel and awaits it. Process, started by the constructor, drains a batch, opens or reuses a
 * SqlConnection and calls OnBatchExecute. It then calls OnResponse so the derived class can
 * complete the waiting tasks, or OnException on failure, and paces itself to the configured
 * interval. Derived classes decide uniqueness, execution and how one batch result maps back to
 * each request.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.Share.Model.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.Share.Services
{
    public abstract class BatchingExecutor<TReq, TRes> 
    {
        private readonly Channel<(TReq, TaskCompletionSource<TRes>)> _tasks = Channel.CreateUnbounded<(TReq, TaskCompletionSource<TRes>)>();
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly TimeSpan _executionInterval;
        private readonly int _batchMaxLimit;
        protected int RemainingTaskCount => _tasks.Reader.Count;
        private readonly string _connectionString;
        private readonly bool _keepSqlConnection;

        private SqlConnection _connection;

        protected abstract void OnResponse(IEnumerable<(TReq, TaskCompletionSource<TRes>)> requests, TRes batchResult);
        protected abstract bool IsUniqueData(TReq req, HashSet<TReq> reqUniqueCollection);
        protected abstract Task<TRes> OnBatchExecute(SqlConnection conn, IEnumerable<TReq> batch, CancellationToken cancellationToken);
        protected BatchingExecutor(string connectionString, IOptions<ConcurrencyConfiguration>? concurrencyConfiguration)
        {
            _connectionString = connectionString;
            // With no configuration, a batch holds up to 1000 unique requests, the loop waits zero
            // time between batches and the connection is kept open.
            _batchMaxLimit = concurrencyConfiguration?.Value.BatchExecutionConfig?.BatchMaxLimit ?? 1000;
            var milliSecInterval = concurrencyConfiguration?.Value.BatchExecutionConfig?.IntervalTimeInMilliSec ?? default;
            _executionInterval = TimeSpan.FromMilliseconds(milliSecInterval);
            _keepSqlConnection = concurrencyConfiguration?.Value.BatchExecutionConfig?.KeepSqlConnection ?? true;
            Process();
        }

        protected async Task<TRes> Execute(TReq request)
        {
            var taskCompletionSource = new TaskCompletionSource<TRes>();
            // The channel is unbounded, so the write never waits for space; the caller then waits
            // until the loop completes or faults this source.
            await _tasks.Writer.WriteAsync((request, taskCompletionSource));
            // return task result
            return await taskCompletionSource.Task;
        }
        /// <summary>
        /// By default, fails every request in the batch with the same exception.
        /// </summary>
        protected virtual void OnException(IEnumerable<(TReq, TaskCompletionSource<TRes>)> requests, Exception exception)
        {
            foreach (var (_, taskCompletionSource) in requests)
                taskCompletionSource.SetException(exception);
        }
        private async Task Process()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                var batch = await GetBatch();
                var startTime = Stopwatch.GetTimestamp();
                try
                {
                    // The connection is opened lazily and reopened after a broken or closed state,
                    // so one connection serves successive batches while it stays usable.
                    if (_connection == null || _connection.State == ConnectionState.Broken || _connection.State == ConnectionState.Closed)
                    {
                        _connection = new SqlConnection(_connectionString);
                        await _connection.OpenAsync();
                    }
                    var result = await OnBatchExecute(_connection, batch.Select(e => e.Item1), _cancellation.Token);
                    // When connections are not kept, each batch closes and drops its connection,
                    // ignoring close errors, and the next batch opens a fresh one.
                    if (!_keepSqlConnection)
                    {
                        try
                        {
                            _connection.Close();
                            _connection.Dispose();
                            _connection = null;
                        }
                        catch (Exception) { }
                    }

                    OnResponse(batch, result);
                }
                catch (Exception e)
                {
                    OnException(batch, e);
                }
                // Converts Stopwatch ticks to TimeSpan ticks; with a 500 ms interval, a batch
                // taking 120 ms is followed by a 380 ms wait, while one taking 600 ms starts the
                // next batch at once.
                var elapsedTime = TimeSpan.FromTicks((Stopwatch.GetTimestamp() - startTime) * TimeSpan.TicksPerSecond / Stopwatch.Frequency);
                var timeRemaining = _executionInterval - elapsedTime;
                if (timeRemaining > TimeSpan.Zero)
                {
                    await Task.Delay(timeRemaining);
                }
            }
        }
        private async Task<IEnumerable<(TReq, TaskCompletionSource<TRes>)>> GetBatch()
        {
            var batch = new List<(TReq, TaskCompletionSource<TRes>)>();
            // Wait for the first item
            await _tasks.Reader.WaitToReadAsync();
            // Drain the available items, up to the max count of unique items
            var uniqueData = new HashSet<TReq>();
            // Only requests that IsUniqueData accepts count toward the limit, yet rejected ones
            // still join the batch: with limit 3 and queued A, A, B, C, D, where the second A is
            // rejected, the batch takes A, A, B, C and D waits for the next round.
            for (int i = 0; i < _batchMaxLimit && _tasks.Reader.TryRead(out var task);)
            {
                if (IsUniqueData(task.Item1, uniqueData))
                {
                    uniqueData.Add(task.Item1);
                    ++i;
                }
                batch.Add(task);
            }
            return batch;
        }
    }
}
