namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.FileTransfer;

/// <summary>
/// One row of file-transfer progress for a remote session, as returned by the FileTransfer stored
/// procedures. Nullable members map to nullable columns.
/// </summary>
public class FileTransferData
{
    /// <summary>
    /// GUID of the transfer
    /// </summary>
    public Guid SessionId { get; set; }

    /// <summary>
    /// DEVICE GUID
    /// </summary>
    public Guid DsSessionId { get; set; }

    /// <summary>
    /// User GUID because of multiple dsSessionId
    /// </summary>
    public Guid UserId { get; set; }

    /// <summary>
    /// RoomID
    /// </summary>
    public Guid? RoomId { get; set; }

    /// <summary>
    /// Request to upload
    /// </summary>
    public string UploadRequest { get; set; }

    /// <summary>
    /// Date when Transfer was started
    /// </summary>
    public DateTime CreationTime { get; set; }

    /// <summary>
    /// Last update date
    /// </summary>
    public DateTime? UpdateTime { get; set; }

    /// <summary>
    /// Parts of a file which has been transferred 
    /// </summary>
    public int BlocksTransferred { get; set; }

    /// <summary>
    /// Expected total parts to upload the whole file
    /// </summary>
    public int TotalBlocks { get; set; }
}
