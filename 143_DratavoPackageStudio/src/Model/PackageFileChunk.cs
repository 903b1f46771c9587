/*
 * Represents one entry of a package's chunk table. A chunk whose path is NoFilePath continues the
 * file of the preceding first chunk and carries no flags. A first chunk also stores a 16-bit flags
 * field and uses its path as Id. WriteToStream emits the fields in the same order the reading
 * constructor consumes them. Equality and hashing use only Id, which is what grouping a file's
 * chunks depends on.
 */
using System;

using Dratavo.Comm.Protocol;

namespace Dratavo.PackageStudio.Model;
#pragma warning disable CA1515

internal class PackageFileChunk : IEquatable<PackageFileChunk>
{
    public static PackageFileChunk EmptyFileChunk { get; } = new();

    internal const string NoFilePath = @"*\";

    internal const string ScriptRoot = @"|\";
    private string _fullPath;

    public PackageFileChunk()
    {
    }

    protected PackageFileChunk(DratavoStreamReader reader)
    {
        FileOffset = reader.ReadUInt32();
        CompressedLength = reader.ReadUInt16();
        UncompressedLength = reader.ReadUInt16();
        FullPath = reader.ReadDratavoString();

        IsFirstChunk = FullPath != NoFilePath;

        if (IsFirstChunk)
        {
            Flags = (PackageFileFlags)reader.ReadUInt16();
            Id = FullPath;
        }
    }

    public string Id { get; set; }

    public uint FileOffset { get; set; }

    public ushort CompressedLength { get; set; }

    public ushort UncompressedLength { get; set; }

    public bool IsFirstChunk { get; set; }

    public string FullPath
    {
        get => _fullPath;
        // A null path is stored as NoFilePath, so a null string read from the stream marks a
        // continuation chunk.
        set => _fullPath = value ?? NoFilePath;
    }

    public PackageFileFlags Flags { get; set; }

    /// <summary>
    /// The chunk's content as stored in the package (compressed and encoded per the package flags).
    /// </summary>
    public byte[] Data { get; set; }

    /// <summary>
    /// For example, offset 1000 with CompressedLength 200 gives 1200, the offset just past this
    /// chunk's data.
    /// </summary>
    public uint GetNextOffset() => FileOffset + CompressedLength;

    public bool Equals(PackageFileChunk other) => Id == other.Id;

    public override bool Equals(object obj)
    {
        return obj is PackageFileChunk chunk && Equals(chunk);
    }

    public override int GetHashCode() => Id.GetHashCode();

    public string GetPath()
    {
        // Script files drop the two-character ScriptRoot prefix, so "|\setup.sh" becomes
        // "setup.sh".
        return !Flags.HasFlag(PackageFileFlags.ScriptFile) ? FullPath : FullPath.Remove(0, ScriptRoot.Length);
    }

    internal static PackageFileChunk ReadFromStream(DratavoStreamReader reader) => new(reader);

    internal void WriteToStream(DratavoStreamWriter writer)
    {
        writer.Write(FileOffset);
        writer.Write(CompressedLength);
        writer.Write(UncompressedLength);
        writer.Write(FullPath);
        if (IsFirstChunk)
        {
            writer.Write((ushort)Flags);
        }
    }
}
