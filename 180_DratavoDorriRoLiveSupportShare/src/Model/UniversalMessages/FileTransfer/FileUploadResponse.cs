namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;

using System;

/// <summary>
/// File Upload Response
/// </summary>
public class FileUploadResponse : MellerexMessage
{
    /// <summary>
    /// Id
    /// </summary>
    public Guid? Id { get; set; } = null;

    /// <summary>
    /// Chunk
    /// </summary>
    public long? Chunk { get; set; }

    /// <summary>
    /// Acknowledgement window size, null when none is given.
    /// </summary>
    public int? AckWindow { get; set; }

    /// <summary>
    /// Start position of the file
    /// </summary>
    public long? Start { get; set; }
}
