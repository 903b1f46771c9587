namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;

using System;

/// <summary>
/// File Download Request
/// </summary>
public class FileDownloadRequest : MellerexMessage
{
    /// <summary>
    /// Id
    /// </summary>
    public Guid MessageId { get; set; }

    /// <summary>
    /// Maximum chunk size
    /// </summary>
    public long? ChunkMax { get; set; }

    /// <summary>
    /// Start
    /// </summary>
    public long? Start { get; set; }

    /// <summary>
    /// DstPath
    /// </summary>
    public string? DstPath { get; set; }
}
