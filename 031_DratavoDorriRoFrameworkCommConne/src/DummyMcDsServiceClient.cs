/*
 * Stands in for IMcDsServiceClient when no file transfer service is wired up. Both transfer calls
 * throw NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using Dratavo.MobiControl.Integration.DorriRo.RPC.Model;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    public class DummyMcDsServiceClient : IMcDsServiceClient
    {
        /// <summary>
        /// The empty accessors drop every subscription, so handlers are never raised.
        /// </summary>
        public event EventHandler<FileTransferProgress> FileTransferProgress
        {
            add { }
            remove { }
        }

        public Task<Guid> StartFileTransfer(string deviceId, Guid sessionId, string srcPath, string dstPath, bool isUpload)
        {
            throw new NotSupportedException();
        }

        public Task CancelFileTransfer(string deviceId, Guid sessionId, Guid dsSessionId)
        {
            throw new NotSupportedException();
        }
    }
}
