/*
 * Starts and cancels device file transfers by device and session id, and raises progress events
 * while they run.
 */
using System;
using System.Threading.Tasks;
using Dratavo.MobiControl.Integration.DorriRo.RPC.Model;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    public interface IMcDsServiceClient
    {
        event EventHandler<FileTransferProgress> FileTransferProgress;

        Task<Guid> StartFileTransfer(string deviceId, Guid sessionId, string srcPath, string dstPath, bool isUpload);

        Task CancelFileTransfer(string deviceId, Guid sessionId, Guid dsSessionId);
    }
}
