using System;
using System.IO;
using Dratavo.Comm.Protocol;
using Dratavo.PackageStudio.Properties;

namespace Dratavo.PackageStudio.Model
{
    /// <summary>
    ///     Represents the header of a package.
    /// </summary>
    public class PackageHeader
    {
        /// <summary>
        /// Represents a constant value for a large size.
        /// </summary>
        public const byte LargeSize = 2;

        /// <summary>
        /// Represents a constant value for the small size.
        /// </summary>
        public const byte SmallSize = 1;
        /// <summary>
        /// Backing field for CompressedHeaderLength; it is ignored by the getter while the
        /// Compressed flag is clear.
        /// </summary>
        private uint _compressedHeaderLength;

        /// <summary>
        ///     Initializes a new instance of the <see cref="PackageHeader"/> class with the specified package flags.
        /// </summary>
        /// <param name="flags">
        ///     The package flags, which indicate whether the package is compressed or encoded.
        /// </param>
        public PackageHeader(PackageTypeFlags flags = PackageTypeFlags.Compressed | PackageTypeFlags.Encoded)
        {
            // Lengths stay zero until Initialize is called, so Version reads as SmallSize until
            // then.
            TypeFlags = flags;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PackageHeader"/> class.
        /// </summary>
        /// <param name="reader">The <see cref="DratavoStreamReader"/> to read the package header from.</param>
        /// <exception cref="FormatException">Thrown when the version of the package header is invalid.</exception>
        protected PackageHeader(DratavoStreamReader reader)
        {
            // Layout: version byte, flags byte, then two lengths that are 16-bit for version 1 or
            // 32-bit for version 2.
            try
            {
                byte version = reader.ReadByte();
                // Any version other than 1 or 2 is rejected before the flags byte is read.
                if (version is < SmallSize or > LargeSize)
                    throw new FormatException("version");
                TypeFlags = (PackageTypeFlags)reader.ReadByte();
                // The version byte chooses the width of the two length fields; reading them with
                // the wrong width would misalign everything after the header.
                if (version == SmallSize)
                {
                    UncompressedHeaderLength = reader.ReadUInt16();
                    CompressedHeaderLength = reader.ReadUInt16();
                }
                else
                {
                    UncompressedHeaderLength = reader.ReadUInt32();
                    CompressedHeaderLength = reader.ReadUInt32();
                }
            }
            catch (EndOfStreamException ex)
            {
                // A truncated header surfaces as FormatException, the same type used for a bad
                // version.
                throw new FormatException(Resources.InvalidHeader, ex);
            }
        }

        /// <summary>
        ///     Gets or sets the flags associated with the package type.
        /// </summary>
        public PackageTypeFlags TypeFlags { get; set; }

        /// <summary>
        ///     Gets the length of the uncompressed header.
        /// </summary>
        /// <value>
        ///     The length of the uncompressed header.
        /// </value>
        public uint UncompressedHeaderLength { get; private set; }

        /// <summary>
        ///     Gets the length of the compressed header.
        /// </summary>
        /// <value>
        ///     The length of the compressed header.
        /// </value>
        public uint CompressedHeaderLength
        {
            // An uncompressed package stores no separate compressed length, so the uncompressed
            // length serves as the on-disk size.
            get => TypeFlags.HasFlag(PackageTypeFlags.Compressed) ? _compressedHeaderLength : UncompressedHeaderLength;
            private set => _compressedHeaderLength = value;
        }

        /// <summary>
        ///     Gets the version of the package header.
        /// </summary>
        /// <value>
        ///     The version of the package header.
        /// </value>
        public byte Version => UncompressedHeaderLength <= ushort.MaxValue && CompressedHeaderLength <= ushort.MaxValue ? SmallSize : LargeSize;

        /// <summary>
        /// Gets the total length of the package.
        /// </summary>
        /// <value>
        /// The total length of the package.
        /// </value>
        internal long TotalLength => CompressedHeaderLength + (Version == SmallSize ? 6 : 10);

        /// <summary>
        ///     Reads the package header from the specified <paramref name="reader" />.
        /// </summary>
        /// <param name="reader">The reader stream to read from.</param>
        /// <returns>The package header.</returns>
        internal static PackageHeader ReadFromStream(DratavoStreamReader reader) => new(reader);

        /// <summary>
        /// Initializes the properties of the package header.
        /// </summary>
        /// <param name="headerLength">The length of the uncompressed header.</param>
        /// <param name="compressedHeaderLength">The length of the compressed header. If not specified, the length of the uncompressed header is used.</param>
        internal void Initialize(int headerLength, int? compressedHeaderLength)
        {
            // The int is cast without a check, so a negative length becomes a very large uint and
            // selects LargeSize.
            UncompressedHeaderLength = (uint)headerLength;
            // A null compressed length means the header is stored uncompressed at the same size.
            CompressedHeaderLength = compressedHeaderLength != null ? (uint)compressedHeaderLength : UncompressedHeaderLength;
        }

        /// <summary>
        ///     Writes the package header to an output stream.
        /// </summary>
        /// <param name="writer">The writer stream.</param>
        internal void WriteToStream(DratavoStreamWriter writer)
        {
            // Version is recomputed from both header lengths, so the widths chosen below
            // match the version byte just written.
            writer.Write(Version);
            writer.Write((byte)TypeFlags);
            if (Version == SmallSize)
            {
                // These casts are exact here because Version is SmallSize only when both
                // lengths fit in a ushort.
                writer.Write((ushort)UncompressedHeaderLength);
                writer.Write((ushort)CompressedHeaderLength);
            }
            else
            {
                // Written as int; the reader takes the same four bytes back as uint.
                writer.Write((int)UncompressedHeaderLength);
                writer.Write((int)CompressedHeaderLength);
            }
        }
    }
}
