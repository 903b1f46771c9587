/*
 * Answers StartFileTransfer with a Guid TransferId, an initial status and the ExternalTransferId.
 */
using System;

namespace Dratavo.MobiControl.Integration.DorriRo.RPC.Model
{
    public class FileTransferResponse
    {
        public Guid TransferId { get; set; }
        public FileTransferStatus Status { get; set; }
        public string ExternalTransferId { get; set; }
    }
}
