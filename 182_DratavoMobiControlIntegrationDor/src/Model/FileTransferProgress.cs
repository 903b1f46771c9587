/*
 * Carries one progress report for a transfer: its Guid, its current status, its
 * ExternalTransferId, and BlocksTransferred out of TotalBlocks.
 */
using System;

namespace Dratavo.MobiControl.Integration.DorriRo.RPC.Model
{
    public class FileTransferProgress
    {
        public Guid TransferId { get; set; }
        public FileTransferStatus Status { get; set; }
        public string ExternalTransferId { get; set; }
        public int BlocksTransferred { get; set; }
        public int TotalBlocks { get; set; }
    }
}
