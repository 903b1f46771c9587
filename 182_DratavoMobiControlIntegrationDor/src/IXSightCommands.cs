/*
 * Declares one operation that reports a transfer's progress, with block counts, and returns a
 * FileTransferStatus.
 */
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.Integration.DorriRo.RPC.Model;

namespace Dratavo.MobiControl.Integration.DorriRo.RPC
{
    public interface IXSightCommands
    {
        [OneWayOperation]
        FileTransferStatus NotifyFileTransfer(FileTransferProgress transferProgress);
    }
}
