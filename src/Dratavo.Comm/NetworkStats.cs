namespace Dratavo.Comm
{
    /// <summary>
    /// Byte and frame counters of the links of one configuration.
    /// </summary>
    public sealed class NetworkStats
    {
        private long _bytesSent;
        private long _bytesReceived;
        private long _framesSent;
        private long _framesReceived;

        /// <summary>
        /// Gets the counters made current last, the ones the process reports.
        /// </summary>
        public static NetworkStats Current { get; private set; }

        public long BytesSent => Interlocked.Read(ref _bytesSent);

        public long BytesReceived => Interlocked.Read(ref _bytesReceived);

        public long FramesSent => Interlocked.Read(ref _framesSent);

        public long FramesReceived => Interlocked.Read(ref _framesReceived);

        public void SetAsCurrent()
        {
            Current = this;
        }

        internal void Sent(int bytes)
        {
            Interlocked.Add(ref _bytesSent, bytes);
            Interlocked.Increment(ref _framesSent);
        }

        internal void Received(int bytes)
        {
            Interlocked.Add(ref _bytesReceived, bytes);
            Interlocked.Increment(ref _framesReceived);
        }
    }
}
