namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;

using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using System;

/// <summary>
/// Progress of one transfer. The block counts and ErrorCode default to null, so receivers must not
/// assume they are set.
/// </summary>
public class FileTransferProgress : MellerexMessage
{
    /// <summary>
    /// Id
    /// </summary>
    public Guid Id { get; set; } = Guid.Empty;

    /// <summary>
    /// Status
    /// </summary>
    public FileTransferStatus Status { get; set; }

    /// <summary>
    /// Blocks Transferred
    /// </summary>
    public int? BlocksTransferred { get; set; } = null;

    /// <summary>
    /// Total Blocks
    /// </summary>
    public int? TotalBlocks { get; set; } = null;

    /// <summary>
    /// Error Code
    /// </summary>
    public ErrorCode? ErrorCode { get; set; } = null;
}
