using System.Buffers;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Raw data of one received or sent unit, held in a pooled buffer until disposed.
    /// </summary>
    public sealed partial class PocketMessage : IDisposable
    {
        private byte[] _buffer;
        private readonly int _length;

        public PocketMessage(ReadOnlySpan<byte> data)
        {
            _buffer = ArrayPool<byte>.Shared.Rent(data.Length);
            _length = data.Length;
            data.CopyTo(_buffer);
        }

        public ReadOnlyMemory<byte> Data => _buffer == null ? ReadOnlyMemory<byte>.Empty : _buffer.AsMemory(0, _length);

        public void Dispose()
        {
            var buffer = Interlocked.Exchange(ref _buffer, null);
            if (buffer != null)
            {
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }
    }
}
