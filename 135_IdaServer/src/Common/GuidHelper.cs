/*
 * Combines a list of GUIDs into one order-dependent GUID by hashing the first half with one
 * XxHash64 and the rest with another, then joining the two 8-byte hashes.
 */
using System;
using System.Collections.Generic;
using System.IO.Hashing;

namespace Ida.Server.Common
{
    using System.Buffers;

    internal static class GuidHelper
    {
        public static Guid Merge(params Guid[] guids)
        {
            return Merge((IReadOnlyList<Guid>)guids);
        }

        public static Guid Merge(IReadOnlyList<Guid> guids)
        {
            // 128 bits 
            Span<byte> data = stackalloc byte[16];

            // To efficiently calculate a 128-bit hash, we need two 64-bit hash functions.
            var left = new XxHash64();
            var right = new XxHash64();

            // For 3 GUIDs middle is 1, so index 0 goes to left and indexes 1 and 2 go to right;
            // with fewer than two GUIDs, left hashes nothing.
            var middle = guids.Count / 2;

            for (int i=0; i < guids.Count; i ++)
            {
                var guid = guids[i];
                var hash = i < middle ? left : right;
                hash.Append(guid.ToByteArray());
            }

            left.TryGetCurrentHash(data, out _);
            right.TryGetCurrentHash(data.Slice(8), out _);

            return new Guid(data);
        }
    }
}
