namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;

using System;

/// <summary>
/// Snapshot of one transfer session. RoomId is null when the session is not tied to a room.
/// </summary>
public class FileTransferSessionModel
{
    /// <summary>
    /// Session Id
    /// </summary>
    public Guid SessionId { get; set; }

    /// <summary>
    /// RoomId Id
    /// </summary>
    public Guid? RoomId { get; set; }

    /// <summary>
    /// True if the session is an upload
    /// </summary>
    public bool IsUpload { get; set; }

    /// <summary>
    /// Blocks Transferred
    /// </summary>
    public int BlocksTransferred { get; set; }

    /// <summary>
    /// Total Blocks
    /// </summary>
    public int TotalBlocks { get; set; }
}
