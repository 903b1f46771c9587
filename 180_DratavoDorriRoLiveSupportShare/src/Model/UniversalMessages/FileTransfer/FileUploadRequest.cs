namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;

using System;

/// <summary>
/// File Upload Request
/// </summary>
public class FileUploadRequest : MellerexMessage
{
    /// <summary>
    /// Name of file
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// Size of file
    /// </summary>
    public long Size { get; set; }

    /// <summary>
    /// Hash of file
    /// </summary>
    public string Hash { get; set; } = null!;

    /// <summary>
    /// Room Id
    /// </summary>
    public Guid RoomId { get; set; }

    /// <summary>
    /// Max Chunk
    /// </summary>
    public long? ChunkMax { get; set; }

    /// <summary>
    /// Source Path
    /// </summary>
    public string? SrcPath { get; set; }
}
