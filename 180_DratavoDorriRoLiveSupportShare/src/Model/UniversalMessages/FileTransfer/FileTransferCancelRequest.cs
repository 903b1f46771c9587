namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;

using System;

/// <summary>
/// File Transfer Cancel Request
/// </summary>
public class FileTransferCancelRequest : MellerexMessage
{
    /// <summary>
    /// Id
    /// </summary>
    public Guid Id { get; set; }
}
