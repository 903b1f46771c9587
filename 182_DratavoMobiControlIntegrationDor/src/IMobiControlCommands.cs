/*
 * Declares three operations: Register with server identity and version, start a file transfer, and
 * cancel one by its Guid.
 */
using System;
using Dratavo.MobiControl.Integration.DorriRo.RPC.Model;

namespace Dratavo.MobiControl.Integration.DorriRo.RPC
{
    public interface IMobiControlCommands
    {
        RegisterResponse Register(RegisterRequest request);

        FileTransferResponse StartFileTransfer(FileTransferRequest request);

        FileTransferStatus CancelFileTransfer(Guid transferId);
    }
}
