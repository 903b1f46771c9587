/*
 * Gives concrete session channels a shared base that puts limits on their awaited operations.
 * Subclasses supply connect, read, write and close. The protected helpers race a pending task
 * against the Timeout delay or the CancellationToken. When the task loses the race, the helper
 * calls Close and then throws TimeoutException or OperationCanceledException. Timeout and
 * CancellationToken should therefore be set before an operation is wrapped.
 */
using Dratavo.DorriRo.Tunnel.Service.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Tunnel.Service.Channels
{
    /// <summary>
    /// Base class representing a session to an endpoint.
    /// </summary>
    internal abstract class SessionChannel : ISessionChannel
    {
        /// <summary>
        /// This is the default Timeout in milliseconds, so a wrapped operation gets ten seconds
        /// unless the property is changed.
        /// </summary>
        private const int TimeoutMs = 10000;

        #region Properties / Indexers

        /// <inheritdoc />
        public abstract bool IsConnected { get; }

        /// <inheritdoc />
        public int Timeout { get; set; } = TimeoutMs;

        /// <inheritdoc />
        public int SessionId { get; set; }
        /// <inheritdoc />
        public CancellationToken CancellationToken { get; set; }

        #endregion

        /// <inheritdoc />
        public abstract void Close();

        /// <inheritdoc />
        public abstract Task ConnectAsync(CredentialsModel credentials = null);

        /// <inheritdoc />
        public abstract Task<int> ReadAsync(byte[] buffer, int offset, int count);

        /// <inheritdoc />
        public abstract Task WriteAsync(byte[] buffer, int offset, int count);

        /// <summary>
        /// Waits the specified task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        /// <exception cref="System.TimeoutException">Session timed out waiting for operation to complete.</exception>
        protected async Task TimeoutWaitAsync(Task task)
        {
            // A Timeout of zero or less skips the race, so the task is awaited with no time limit
            // and the CancellationToken is not observed.
            if (Timeout <= 0)
            {
                await task;
            }
            else if (await Task.WhenAny(task, Task.Delay(Timeout, CancellationToken)) == task)
            {
                // Awaiting the finished task again rethrows its exception, if it has one, instead
                // of leaving it inside the WhenAny result.
                await task;
            }
            else
            {
                // The delay wins either by elapsing or by being cancelled through the token, and
                // the token check tells the two apart. For example, a Timeout of 10000 with no
                // cancellation reaches this point after ten seconds and throws TimeoutException.
                if (!CancellationToken.IsCancellationRequested)
                {
                    // On both paths the channel is closed before the exception leaves this method.
                    Close();
                    throw new TimeoutException($"Session {SessionId} timed out waiting for operation to complete.");
                }
                Close();
                throw new OperationCanceledException($"Session {SessionId} is cancelled.", CancellationToken);
            }
        }

        /// <summary>
        /// Waits the specified task.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        /// <exception cref="System.TimeoutException">Session timed out waiting for operation to complete.</exception>
        protected async Task<T> TimeoutWaitAsync<T>(Task<T> task)
        {
            if (Timeout <= 0)
            {
                return await task;
            }

            if (await Task.WhenAny(task, Task.Delay(Timeout, CancellationToken)) == task)
            {
                return await task;
            }
            if (!CancellationToken.IsCancellationRequested)
            {
                Close();
                throw new TimeoutException($"Session {SessionId} timed out waiting for operation to complete.");
            }
            Close();
            throw new OperationCanceledException($"Session {SessionId} is cancelled.", CancellationToken);
        }

        /// <summary>
        /// Waits for the task with cancellation.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        protected async Task<T> WithCancellation<T>(Task<T> task)
        {
            // RunContinuationsAsynchronously keeps the code after WhenAny from running inline on
            // the thread that cancels the token.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // If the token is already cancelled, Register runs the callback at once, so tcs
            // completes immediately.
            var registration = CancellationToken.Register(() => tcs.TrySetResult(true));

            try
            {
                // No time limit applies here, so only cancellation can end the wait before the
                // task finishes.
                var completed = await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);
                if (completed != task)
                {
                    Close();
                    throw new OperationCanceledException($"Session {SessionId} is cancelled.", CancellationToken);
                }

                return await task.ConfigureAwait(false);
            }
            finally
            {
                // Disposing in finally removes the callback whether the task finished, faulted or
                // lost to cancellation.
                registration.Dispose();
            }
        }
    }
}
