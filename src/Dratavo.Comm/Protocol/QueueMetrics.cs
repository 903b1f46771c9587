namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Counters of a message queue, kept while <see cref="Enabled"/> is on.
    /// </summary>
    public sealed class QueueMetrics
    {
        private long _processed;
        private long _failed;

        public bool Enabled { get; set; } = true;

        public long Processed => Interlocked.Read(ref _processed);

        public long Failed => Interlocked.Read(ref _failed);

        internal void Count(bool succeeded)
        {
            if (Enabled)
            {
                Interlocked.Increment(ref succeeded ? ref _processed : ref _failed);
            }
        }
    }
}
