using System;
using System.IO.Hashing;
using System.Text;

namespace Dratavo.Mellerex.Share.Utils.Hashing
{
    /// <summary>
    /// Use non-crypto algorithm to compute hashes of GUIDs xxHash128
    /// XX take advantage of the data distribution with use of sparse sampling, minimize collisions and speed to strength ratio
    /// </summary>
    public class FastHash
    {
        private readonly XxHash128 _algo = new XxHash128();

        /// <summary>
        /// Update data
        /// </summary>
        public FastHash Update(int? x)
        {
            if (!x.HasValue) return empty();
            return update(BitConverter.GetBytes(x.Value));
        }

        /// <summary>
        /// Update data
        /// </summary>
        public FastHash Update(long? x)
        {
            if (!x.HasValue) return empty();
            return update(BitConverter.GetBytes(x.Value));
        }

        public FastHash Update(Guid? x)
        {
            if (!x.HasValue) return empty();
            return update(x.Value.ToByteArray());
        }

        public FastHash Update(DateTime? x)
        {
            if (!x.HasValue) return empty();
            return update(BitConverter.GetBytes(x.Value.ToBinary()));
        }

        public FastHash Update(string s)
        {
            if (string.IsNullOrEmpty(s)) return empty();
            var bytes = Encoding.UTF8.GetBytes(s);
            return Update(bytes.Length).update(bytes);
        }

        /// <summary>
        /// Finalize returns 16wide bytes
        /// </summary>
        public Guid Finalize()
        {
            return new Guid(_algo.GetCurrentHash());
        }

        private FastHash empty()
        {
            _algo.Append(Guid.Empty.ToByteArray());
            return this; // for chaining
        }

        /// <summary>
        /// Update the hash with new data
        /// </summary>
        private FastHash update(byte[] data)
        {
            _algo.Append(data);
            return this;
        }
    }
}
