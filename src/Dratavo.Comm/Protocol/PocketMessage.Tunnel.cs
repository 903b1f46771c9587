namespace Dratavo.Comm.Protocol
{
    public sealed partial class PocketMessage
    {
        /// <summary>
        /// Gets the kind of the unit, for tunnel data a <see cref="Tunnelling.TunnelMessage.MessageTypes"/> value.
        /// </summary>
        public int MessageType { get; init; }

        /// <summary>
        /// Gets a read-only stream over the data.
        /// </summary>
        public Stream Payload => _buffer == null ? Stream.Null : new MemoryStream(_buffer, 0, _length, false);
    }
}
