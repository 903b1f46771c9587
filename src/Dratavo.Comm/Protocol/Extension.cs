using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Comm.Protocol
{
    public static class Extension
    {
        /// <summary>
        /// Opens a connection, trying again every <paramref name="reconnectInterval"/> seconds while
        /// attempts fail; 0 or less tries once.
        /// </summary>
        public static async Task<ICommConnection> ConnectAsync(this CommEnvironment environment, string host, int port, X509Certificate clientCertificate, bool secureConnectionOnly, int timeoutMilliseconds, int reconnectInterval)
        {
            while (true)
            {
                try
                {
                    return await environment.ConnectAsync(host, port, clientCertificate, secureConnectionOnly, timeoutMilliseconds).ConfigureAwait(false);
                }
                catch (Exception ex) when (reconnectInterval > 0 && ex is not ObjectDisposedException)
                {
                    Log.Warning("{0}:{1}: Connecting failed, trying again in {2} s: {3}", host, port, reconnectInterval, ex.Message);
                    await Task.Delay(reconnectInterval * 1000).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Sends a message that expects no reply; the frame is written before the task returns.
        /// </summary>
        public static Task SendAsync(this ICommConnection connection, Message message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            connection.Send(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks the peer to send pulses on the connection, or to stop.
        /// </summary>
        public static void EnablePeerPulse(this ICommConnection connection, bool enable)
        {
            if (connection is CommConnection commConnection)
            {
                commConnection.WriteFrame(new MessageHeader(MessageFlags.Control, 0, enable ? 1 : 0).ToFrame());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the link runs over TLS and the peer showed a certificate
        /// that passed every check.
        /// </summary>
        public static bool IsSecure(this IConnection connection)
        {
            return connection.IsEncrypted && connection.SslError == SSLError.Success && connection.RemoteCertificate != null;
        }

        /// <summary>
        /// Waits for the task at most the given seconds; 0 or less waits without limit.
        /// </summary>
        /// <exception cref="TimeoutException">The task did not finish in time.</exception>
        public static async Task TimeoutWait(this Task task, int timeoutSeconds, CancellationToken cancellationToken)
        {
            if (timeoutSeconds > 0)
            {
                await task.WaitAsync(TimeSpan.FromSeconds(timeoutSeconds), cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await task.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <inheritdoc cref="TimeoutWait(Task, int, CancellationToken)"/>
        public static async Task<T> TimeoutWait<T>(this Task<T> task, int timeoutSeconds, CancellationToken cancellationToken)
        {
            await ((Task)task).TimeoutWait(timeoutSeconds, cancellationToken).ConfigureAwait(false);
            return await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Gets a value indicating whether any bit of the mask is set.
        /// </summary>
        public static bool TestBit(this uint value, uint mask)
        {
            return (value & mask) != 0;
        }

        /// <summary>
        /// Sets or clears the bits of the mask.
        /// </summary>
        public static void SetBit(ref this uint value, uint mask, bool set)
        {
            value = set ? value | mask : value & ~mask;
        }

        /// <summary>
        /// Makes an await continue on the given scheduler.
        /// </summary>
        public static CustomTaskAwaitable ConfigureTaskScheduler(this Task task, TaskScheduler scheduler)
        {
            return new CustomTaskAwaitable(task, scheduler);
        }

        /// <inheritdoc cref="ConfigureTaskScheduler(Task, TaskScheduler)"/>
        public static CustomTaskAwaitable<T> ConfigureTaskScheduler<T>(this Task<T> task, TaskScheduler scheduler)
        {
            return new CustomTaskAwaitable<T>(task, scheduler);
        }

        public readonly struct CustomTaskAwaitable(Task task, TaskScheduler scheduler)
        {
            public Awaiter GetAwaiter() => new Awaiter(task, scheduler);

            public readonly struct Awaiter(Task task, TaskScheduler scheduler) : ICriticalNotifyCompletion
            {
                public bool IsCompleted => task.IsCompleted;

                public void GetResult() => task.GetAwaiter().GetResult();

                public void OnCompleted(Action continuation) => task.ContinueWith(_ => continuation(), CancellationToken.None, TaskContinuationOptions.None, scheduler ?? TaskScheduler.Default);

                public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
            }
        }

        public readonly struct CustomTaskAwaitable<T>(Task<T> task, TaskScheduler scheduler)
        {
            public Awaiter GetAwaiter() => new Awaiter(task, scheduler);

            public readonly struct Awaiter(Task<T> task, TaskScheduler scheduler) : ICriticalNotifyCompletion
            {
                public bool IsCompleted => task.IsCompleted;

                public T GetResult() => task.GetAwaiter().GetResult();

                public void OnCompleted(Action continuation) => task.ContinueWith(_ => continuation(), CancellationToken.None, TaskContinuationOptions.None, scheduler ?? TaskScheduler.Default);

                public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
            }
        }
    }
}
