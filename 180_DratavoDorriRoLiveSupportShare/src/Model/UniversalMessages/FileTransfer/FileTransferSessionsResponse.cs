namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;

using System.Collections.Generic;

/// <summary>
/// File Transfer Session Response
/// </summary>
public class FileTransferSessionsResponse : MellerexMessage
{
    /// <summary>
    /// Sessions
    /// </summary>
    public IEnumerable<FileTransferSessionModel> Sessions { get; set; } = null!;
}
