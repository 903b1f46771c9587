/*
 * Collects requests from many callers into batches and runs each batch on one SQL connection in a
 * single background loop. Execute queues a request with a completion source and awaits it. Process
 * takes batches from GetBatch, opens the connection if needed and calls the subclass's
 * OnBatchExecute. It then completes the waiting callers through OnResponse or, on any exception,
 * OnException.
 */
using System.Data;
using System.Diagnostics;
using System.Threading.Channels;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

namespace Dratavo.DorriRo.LiveSupport.Share.Services;

public abstract class BatchingExecutor<TReq, TRes>
{
    private readonly TimeSpan _executionInterval;
    private readonly int _batchMaxLimit;
    private readonly string _connectionString;
    private readonly bool _keepSqlConnection;

    /// <summary>
    /// Unbounded, so writes in Execute never wait for space.
    /// </summary>
    private readonly Channel<(TReq Request, TaskCompletionSource<TRes> ResultSource)>
        _tasks = Channel.CreateUnbounded<(TReq Request, TaskCompletionSource<TRes> ResultSource)>();

    private SqlConnection _connection = null;
    private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

    protected BatchingExecutor(string connectionString, IOptions<ConcurrencyConfiguration> concurrencyConfiguration)
    {
        _connectionString = connectionString;
        // Without configuration: at most 1000 unique requests per batch, no throttling interval,
        // and the connection kept between batches.
        _batchMaxLimit = concurrencyConfiguration?.Value.BatchExecutionConfig?.BatchMaxLimit ?? 1000;
        var executionInterval = concurrencyConfiguration?.Value.BatchExecutionConfig?.IntervalTimeInMilliSec ?? 0;
        _executionInterval = TimeSpan.FromMilliseconds(executionInterval);
        _keepSqlConnection = concurrencyConfiguration?.Value.BatchExecutionConfig?.KeepSqlConnection ?? true;
        // Starts the processing loop without awaiting it; the loop keeps running until the private
        // cancellation source is cancelled.
        Process();
    }

    protected async Task<TRes> Execute(TReq request)
    {
        var resultSource = new TaskCompletionSource<TRes>();
        await _tasks.Writer.WriteAsync((request, resultSource));
        // Completes when OnResponse or OnException sets this source for its batch.
        return await resultSource.Task;
    }

    protected int RemainingTaskCount => _tasks.Reader.Count;

    protected virtual void OnException(IEnumerable<(TReq request, TaskCompletionSource<TRes> ResultSource)> requests,
                                       Exception exception)
    {
        foreach (var (request, resultSource) in requests)
        {
            resultSource.SetException(exception);
        }
    }

    protected abstract void OnResponse(IEnumerable<(TReq request, TaskCompletionSource<TRes> ResultSource)> requests,
                                       TRes batchResult);

    protected abstract bool IsUniqueData(TReq req, HashSet<TReq> reqUniqueCollection);

    protected abstract Task<TRes> OnBatchExecute(SqlConnection conn, IEnumerable<TReq> batch,
                                                 CancellationToken cancellationToken);

    private async Task Process()
    {
        while (!_cancellation.IsCancellationRequested)
        {
            var batch = await GetBatch();
            var startTime = Stopwatch.GetTimestamp();
            try
            {
                // Reopens when there is no connection or it is broken or closed, such as after the
                // close below when KeepSqlConnection is false.
                if (_connection == null || _connection.State == ConnectionState.Broken ||
                    _connection.State == ConnectionState.Closed)
                {
                    _connection = new SqlConnection(_connectionString);
                    await _connection.OpenAsync();
                }

                var result = await OnBatchExecute(_connection, batch.Select(item => item.Request), _cancellation.Token);
                if (!_keepSqlConnection)
                {
                    try
                    {
                        _connection.Close();
                        _connection.Dispose();
                        _connection = null;
                    }
                    catch (Exception)
                    {
                    }
                }

                OnResponse(batch, result);
            }
            catch (Exception ex)
            {
                // Failures from opening, executing or responding all fault the whole batch, not
                // single requests.
                OnException(batch, ex);
            }

            var massageExecutionTime = TimeSpan.FromSeconds((Stopwatch.GetTimestamp() - startTime) / (double)Stopwatch.Frequency);
            // With a 500 ms interval and a 120 ms batch, the loop waits 380 ms; a longer batch
            // starts the next round at once.
            var throttleTime = _executionInterval - massageExecutionTime;
            if (throttleTime > TimeSpan.Zero)
            {
                await Task.Delay(throttleTime);
            }
        }
    }

    private async Task<IEnumerable<(TReq Request, TaskCompletionSource<TRes> ResultSource)>> GetBatch()
    {
        var batch = new List<(TReq Request, TaskCompletionSource<TRes> resultSource)>();
        var reqUniqueCollection = new HashSet<TReq>();

        var totalItemObtained = 0;
        // Waits until at least one request is queued, so a batch is never empty.
        await _tasks.Reader.WaitToReadAsync();
        // Only requests judged unique count toward the limit; duplicates are still added to the
        // batch and passed to OnBatchExecute. Example with limit 2 and queue A, A, B, C: the batch
        // becomes A, A, B, and C waits for the next round.
        while (totalItemObtained < _batchMaxLimit && _tasks.Reader.TryRead(out var item))
        {
            if (IsUniqueData(item.Request, reqUniqueCollection))
            {
                reqUniqueCollection.Add(item.Request);
                totalItemObtained++;
            }

            batch.Add(item);
        }

        return batch;
    }
}
