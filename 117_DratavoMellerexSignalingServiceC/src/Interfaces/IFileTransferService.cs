/*
 * Declares file transfer over a signaling connection. An upload or download session is started
 * from a request, and chunks, acknowledgements and negative acknowledgements then arrive, each
 * keyed by session id and chunk index.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;
using Dratavo.Mellerex.Share.Model.UniversalMessages.FileTransfer;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface IFileTransferService
{
    FileUploadResponse StartUploadSession(ISignalingConnection connection, FileUploadRequest request);
    FileDownloadResponse StartDownloadSession(ISignalingConnection connection, FileDownloadRequest request,
        ChatAttachment attachment);
    /// <summary>
    /// data comes with index and size, so a caller can pass a larger buffer together with the slice
    /// to read.
    /// </summary>
    Task OnDataReceive(ISignalingConnection connection, Guid sessionId,
        ulong chunkIdx,
        byte[] data,
        int index,
        int size);

    Task OnAckReceive(ISignalingConnection connection, Guid sessionId, ulong chunkIdx);
    /// <summary>
    /// A negative acknowledgement carries an array of chunk indices, while OnAckReceive takes a
    /// single one.
    /// </summary>
    Task OnNackReceive(ISignalingConnection connection, Guid sessionId, ulong[] chunks);
}
