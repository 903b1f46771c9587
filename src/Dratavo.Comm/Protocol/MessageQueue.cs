namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Runs the processing of received messages.
    /// </summary>
    /// <remarks>
    /// Each message is first given to <see cref="Preprocessor"/>, which rejects it by throwing, then
    /// to <see cref="MessageProcessorFactory.GlobalInstance"/>, then to its own processing. A
    /// rejected or failed request is answered with the error.
    /// </remarks>
    public sealed class MessageQueue
    {
        private readonly object _lock = new object();
        private CancellationTokenSource _cancellation = new CancellationTokenSource();
        private SemaphoreSlim _slots;
        private int _slotCount;

        /// <summary>
        /// Gets or sets the thread-pool threads kept ready for processing.
        /// </summary>
        public int MinThreads { get; set; }

        /// <summary>
        /// Gets or sets how many messages are processed at once; 0 or less sets no limit.
        /// </summary>
        public int MaxThreads { get; set; }

        /// <summary>
        /// Gets or sets how many more messages may be processed at once above
        /// <see cref="MaxThreads"/>.
        /// </summary>
        public int MaxBurstThreads { get; set; }

        public QueueMetrics Metrics { get; } = new QueueMetrics();

        /// <summary>
        /// Gets or sets a value indicating whether the messages of one connection are processed
        /// one after the other, in the order they arrived.
        /// </summary>
        public bool UseSynchronizationContext { get; set; }

        /// <summary>
        /// Gets or sets the scheduler processing runs on.
        /// </summary>
        public TaskScheduler TaskScheduler { get; set; } = TaskScheduler.Default;

        /// <summary>
        /// Gets the token cancelled when the handler stops; messages arriving after that are
        /// dropped.
        /// </summary>
        public CancellationToken Cancellation => _cancellation.Token;

        /// <summary>
        /// Raised for each message before it is processed; throwing rejects the message.
        /// </summary>
        public event Action<Message> Preprocessor;

        internal void Start()
        {
            lock (_lock)
            {
                if (_cancellation.IsCancellationRequested)
                {
                    _cancellation.Dispose();
                    _cancellation = new CancellationTokenSource();
                }
            }

            ThreadPool.GetMinThreads(out int workers, out int ports);
            if (MinThreads > workers)
            {
                ThreadPool.SetMinThreads(MinThreads, ports);
            }
        }

        internal void Stop()
        {
            _cancellation.Cancel();
        }

        internal void Enqueue(Message message, CommConnection connection)
        {
            if (Cancellation.IsCancellationRequested)
            {
                return;
            }

            if (UseSynchronizationContext)
            {
                lock (connection)
                {
                    connection.ProcessingTail = connection.ProcessingTail.ContinueWith(_ => ExecuteAsync(message, connection), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler).Unwrap();
                }
            }
            else
            {
                _ = Task.Factory.StartNew(() => ExecuteAsync(message, connection), CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler).Unwrap();
            }
        }

        private async Task ExecuteAsync(Message message, CommConnection connection)
        {
            var slots = GetSlots();
            if (slots != null)
            {
                await slots.WaitAsync().ConfigureAwait(false);
            }

            try
            {
                Preprocessor?.Invoke(message);
                if (!MessageProcessorFactory.GlobalInstance.ProcessMessage(message))
                {
                    await message.ProcessAsync().ConfigureAwait(false);
                }

                Metrics.Count(true);
            }
            catch (Exception ex)
            {
                Metrics.Count(false);
                Log.Error("{0}: Processing {1} failed: {2}", connection, message, ex);
                if (message.IsRequest && connection.DataLink.IsConnected)
                {
                    try
                    {
                        connection.SendError(message, ex.Message);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            finally
            {
                slots?.Release();
            }
        }

        /// <summary>
        /// Gets the limit of messages processed at once, remade when the thread counts change.
        /// </summary>
        private SemaphoreSlim GetSlots()
        {
            int count = MaxThreads > 0 ? MaxThreads + Math.Max(MaxBurstThreads, 0) : 0;
            lock (_lock)
            {
                if (count != _slotCount)
                {
                    _slotCount = count;
                    _slots = count > 0 ? new SemaphoreSlim(count) : null;
                }

                return _slots;
            }
        }
    }
}
