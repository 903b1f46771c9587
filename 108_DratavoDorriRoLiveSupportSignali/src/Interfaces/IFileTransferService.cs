/*
 * Declares the service that moves files over signaling connections in numbered chunks.
 * StartUploadSession or StartDownloadSession opens a session and passes the success response to
 * the given callback. Data, ack, nack and cancel calls then name the session by its Guid. Room
 * closure and participant removal are passed in by room and user Guid, and UpdateSessionsProgress
 * accepts a cancellation token.
 */
using System;
using System.Threading;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface IFileTransferService
{
    Task StartUploadSession(ISignalingConnection connection, FileUploadRequest request, Func<FileUploadResponse, Task> successfulResponse);
    Task StartDownloadSession(ISignalingConnection connection, FileDownloadRequest request, ChatAttachment attachment, Guid? roomId, Func<FileDownloadResponse, Task> successfulResponse);
    Task CancelSession(ISignalingConnection connection, Guid sessionId);
    /// <summary>
    /// data holds the chunk bytes from index for size bytes, so a larger shared buffer can be
    /// passed instead of a trimmed array.
    /// </summary>
    Task OnDataReceive(ISignalingConnection connection, Guid sessionId, long chunkIdx, byte[] data, int index, int size);
    Task OnAckReceive(ISignalingConnection connection, Guid sessionId, long chunkIdx);
    /// <summary>
    /// A nack carries an array of chunk indexes, while an ack names a single chunk.
    /// </summary>
    Task OnNackReceive(ISignalingConnection connection, Guid sessionId, long[] chunks);
    Task<FileTransferSessionsResponse> GetDeviceFileTransferSessions(Guid userId);
    Task<bool> UpdateSessionsProgress(CancellationToken cancellationToken = default);
    Task UpdateAttachmentsSettings();
    Task OnRoomClosed(Guid roomId);
    Task OnRoomParticipantRemoved(Guid roomId, Guid userId);
}
