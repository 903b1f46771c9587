namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;

using System;

/// <summary>
/// File Download Response
/// </summary>
public class FileDownloadResponse : MellerexMessage
{
    /// <summary>
    /// Id
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Chunk
    /// </summary>
    public long? Chunk { get; set; }

    /// <summary>
    /// AckWindow
    /// </summary>
    public int? AckWindow { get; set; }

    /// <summary>
    /// File Name
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// File Size
    /// </summary>
    public long Size { get; set; }

    /// <summary>
    /// Hash of file
    /// </summary>
    public string? Hash { get; set; }
}
