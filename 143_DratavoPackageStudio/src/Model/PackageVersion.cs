/*
 * Holds a package's type flags and its two header lengths, and derives the format version from
 * them: version 1 when both lengths fit in 16 bits, version 2 otherwise. The length getters return
 * the stored value in either case, because version 1 already guarantees that each value fits a
 * ushort.
 */
namespace Dratavo.PackageStudio.Model
{
    public class PackageVersion
    {
        private uint _uncompressedHeaderLength;
        private uint _compressedHeaderLength;

        public PackageVersion(PackageTypeFlags flags = PackageTypeFlags.Compressed | PackageTypeFlags.Encoded)
        {
            TypeFlags = flags;
        }

        public byte Version
        {
            get
            {
                // Example: an uncompressed header of 70,000 bytes exceeds 65,535, which gives
                // version 2.
                return _uncompressedHeaderLength > ushort.MaxValue || _compressedHeaderLength > ushort.MaxValue
                           ? (byte) 2
                           : (byte) 1;
            }
        }

        public PackageTypeFlags TypeFlags { get; set; }

        public uint UncompressedHeaderLength
        {
            get
            {
                return Version == 1
                           ? (ushort) _uncompressedHeaderLength
                           : _uncompressedHeaderLength;
            }
            set { _uncompressedHeaderLength = value; }
        }

        public uint CompressedHeaderLength
        {
            get
            {
                return Version == 1
                           ? (ushort) _compressedHeaderLength
                           : _compressedHeaderLength;
            }
            set { _compressedHeaderLength = value; }
        }
    }
}
