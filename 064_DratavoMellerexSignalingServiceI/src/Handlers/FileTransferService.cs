/*
 * Runs chunked file transfers over a signaling connection: upload sessions collect a client's
 * chunks into a temporary file, and download sessions stream a stored attachment back to the
 * client. Each start method validates the configuration and the request, negotiates the chunk
 * size, and registers a FileTransferSession under a new Guid. The session gets two callbacks: one
 * that sends bytes through the connection's socket, and one that runs when the transfer ends.
 * Incoming data chunks are routed to upload sessions, while ACK and NACK messages are routed to
 * download sessions. When an upload succeeds, the temporary file's SHA-256 is compared with the
 * hash the client sent, the file is moved into the upload folder under that hash, and a chat event
 * is published.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;
using Dratavo.Mellerex.Share.Model.UniversalMessages.FileTransfer;
using Dratavo.Mellerex.Share.Wrappers.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using System.Security.Cryptography;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers
{
    public class FileTransferService : IFileTransferService
    {
        private readonly ILogger<FileTransferService> _logger;
        private readonly AttachmentsConfiguration _attachmentsConfiguration;
        private readonly IMessagingService _messagingService;
        /// <summary>
        /// Sessions are keyed by the Guid returned to the client; entries are added on start and
        /// removed by the matching finish handler.
        /// </summary>
        private readonly Dictionary<Guid, FileTransferSession> _uploadSessions = [];
        private readonly Dictionary<Guid, FileTransferSession> _downloadSessions = [];

        public FileTransferService(
            ILogger<FileTransferService> logger,
            IOptions<AttachmentsConfiguration> attachmentsConfiguration,
            IMessagingService messagingService)
        {
            ArgumentNullException.ThrowIfNull(logger);
            ArgumentNullException.ThrowIfNull(attachmentsConfiguration);
            ArgumentNullException.ThrowIfNull(messagingService);

            _logger = logger;
            // The options value is read once here, and ReadConfiguration validates it again each
            // time it is used.
            _attachmentsConfiguration = attachmentsConfiguration.Value;
            _messagingService = messagingService;
        }

        // Public interface

        public FileUploadResponse? StartUploadSession(ISignalingConnection connection, FileUploadRequest request)
        {
            ArgumentNullException.ThrowIfNull(connection);
            // UserId is nullable and is read as .Value when the session is built, because the
            // upload-finished event needs it.
            ArgumentNullException.ThrowIfNull(connection.UserId);
            ArgumentNullException.ThrowIfNull(request);

            AttachmentsConfiguration filesConfiguration;
            try
            {
                filesConfiguration = ReadConfiguration();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start file upload: failed to load configuration");
                return null;
            }

            // Zero-size uploads, and clients whose largest chunk is below the configured minimum,
            // are refused with null and nothing is logged.
            if (request.Size <= 0 || request.ChunkMax < filesConfiguration.MinChunkSize)
            {
                return null;
            }

            // The chunk size is the smaller of the client's and the server's maximum; for example,
            // client 65536 and server 32768 gives 32768. The check above and ReadConfiguration's
            // max ≥ min rule keep the result at or above MinChunkSize.
            var maxChunk = ulong.Min(request.ChunkMax, filesConfiguration.MaxChunkSize);
            var sessionId = Guid.NewGuid();
            // The temporary file is named after the session id, so concurrent uploads never share
            // a file.
            var tmpFileName = GetTmpFileName(sessionId);
            var ackWindow = GetAckWindow(filesConfiguration);

            try
            {
                var userId = connection.UserId.Value;
                // The first argument is false here and true for downloads. The completion callback
                // captures the request, user and temp path so it can finish the upload without a
                // lookup.
                FileTransferSession session = new(
                    false,
                    sessionId,
                    maxChunk,
                    request.Size,
                    ackWindow,
                    tmpFileName,
                    async (buffer, offset, count) => await Session_DataCallback(connection, buffer, offset, count),
                    result => FileUploadFinished(sessionId, request, userId, tmpFileName, result));
                // Dictionary.Add throws on a duplicate key; that case and any constructor failure
                // are caught below and turned into null.
                _uploadSessions.Add(sessionId, session);

                return new FileUploadResponse { Id = sessionId, Chunk = maxChunk, AckWindow = ackWindow };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start upload session");
                return null;
            }
        }

        public FileDownloadResponse? StartDownloadSession(ISignalingConnection connection, FileDownloadRequest request, ChatAttachment attachment)
        {
            ArgumentNullException.ThrowIfNull(connection);
            ArgumentNullException.ThrowIfNull(request);
            ArgumentNullException.ThrowIfNull(attachment);

            AttachmentsConfiguration filesConfiguration;
            try
            {
                filesConfiguration = ReadConfiguration();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start file download: failed to load configuration");
                return null;
            }

            // Downloads take their size from the attachment, so only the chunk minimum is checked.
            if (request.ChunkMax < filesConfiguration.MinChunkSize)
            {
                return null;
            }
            // Stored files are named by their hash inside the upload folder, the same path
            // FileUploadFinished moves verified uploads to.
            var storageFilePath = GetStorageFilePath(filesConfiguration, attachment.Hash);
            if (!File.Exists(storageFilePath))
            {
                return null;
            }

            var maxChunk = ulong.Min(request.ChunkMax, filesConfiguration.MaxChunkSize);
            var sessionId = Guid.NewGuid();
            var ackWindow = GetAckWindow(filesConfiguration);

            try
            {
                // The download session reads from the stored file and takes its total length from
                // the attachment record, not from the file on disk.
                FileTransferSession session = new(
                    true,
                    sessionId,
                    maxChunk,
                    attachment.Size,
                    ackWindow,
                    storageFilePath,
                    async (buffer, offset, count) => await Session_DataCallback(connection, buffer, offset, count),
                    result => FileDownloadFinished(sessionId, result));
                _downloadSessions.Add(sessionId, session);

                return new FileDownloadResponse
                {
                    Id = sessionId,
                    Chunk = maxChunk,
                    AckWindow = ackWindow,
                    Name = attachment.Name,
                    Size = attachment.Size,
                    Hash = attachment.Hash
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start download session");
                return null;
            }
        }

        /// <summary>
        /// Chunks for an unknown or already finished session id are silently dropped.
        /// </summary>
        public async Task OnDataReceive(ISignalingConnection connection, Guid sessionId, ulong chunkIdx, byte[] data, int index, int size)
        {
            if (_uploadSessions.TryGetValue(sessionId, out var session))
            {
                await session.ProceedData(chunkIdx, data, index, size);
            }
        }
        /// <summary>
        /// Acknowledgements only affect download sessions, because the server is the sender there.
        /// </summary>
        public async Task OnAckReceive(ISignalingConnection connection, Guid sessionId, ulong chunkIdx)
        {
            if (_downloadSessions.TryGetValue(sessionId, out var session))
            {
                await session.ProceedAcknowledgement(chunkIdx);
            }
        }
        /// <summary>
        /// A NACK carries an array of chunk indices, which the session handles in a single call.
        /// </summary>
        public async Task OnNackReceive(ISignalingConnection connection, Guid sessionId, ulong[] chunks)
        {
            if (_downloadSessions.TryGetValue(sessionId, out var session))
            {
                await session.ProceedNonAcknowledgement(chunks);
            }
        }

        /// <summary>
        /// Throws when the ack window is below 1, the minimum chunk is below 100 bytes, or the
        /// maximum is below the minimum; callers catch this and abort. It returns a new object with
        /// environment variables expanded in UploadFolder and leaves the stored options untouched.
        /// Because it runs on every start and on upload completion, the folder is recreated if it
        /// was removed.
        /// </summary>
        private AttachmentsConfiguration ReadConfiguration()
        {
            ArgumentNullException.ThrowIfNull(_attachmentsConfiguration);
            ArgumentOutOfRangeException.ThrowIfLessThan(_attachmentsConfiguration.AcknowledgementWindow, 1u);
            ArgumentOutOfRangeException.ThrowIfLessThan(_attachmentsConfiguration.MinChunkSize, 100ul);
            ArgumentOutOfRangeException.ThrowIfLessThan(_attachmentsConfiguration.MaxChunkSize, _attachmentsConfiguration.MinChunkSize);
            var uploadFolder = Environment.ExpandEnvironmentVariables(_attachmentsConfiguration.UploadFolder);
            Directory.CreateDirectory(uploadFolder); // required for upload. Must be available
            return new()
            {
                MinChunkSize = _attachmentsConfiguration.MinChunkSize,
                MaxChunkSize = _attachmentsConfiguration.MaxChunkSize,
                AcknowledgementWindow = _attachmentsConfiguration.AcknowledgementWindow,
                UploadFolder = uploadFolder
            };
        }

        /// <summary>
        /// The system temp directory is used, so a temporary file and the upload folder may be on
        /// different volumes when File.Move runs.
        /// </summary>
        private string GetTmpFileName(Guid sessionId) => Path.Combine(Path.GetTempPath(), $"{sessionId}.tmp");
        private uint GetAckWindow(AttachmentsConfiguration configuration) => configuration.AcknowledgementWindow;
        /// <summary>
        /// The hash string is used directly as the file name.
        /// </summary>
        private string GetStorageFilePath(AttachmentsConfiguration configuration, string fileHash) => Path.Combine(configuration.UploadFolder, fileHash);

        // Session handlers

        private async Task Session_DataCallback(ISignalingConnection connection, byte[] buffer, int offset, int count)
        {
            // The cast throws InvalidCastException if the connection's socket wrapper does not
            // implement ISocketWrapper.
            await ((ISocketWrapper)connection.SocketWrapper).SendAsync(buffer, offset, count);
        }

        /// <summary>
        /// Once the configuration loads, each branch below either moves the temporary file into
        /// storage or deletes it, and then the session is removed.
        /// </summary>
        private async Task FileUploadFinished(Guid sessionId, FileUploadRequest request, Guid userId, string tmpFileName, bool result)
        {
            AttachmentsConfiguration configuration;
            try
            {
                configuration = ReadConfiguration();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Can't complete file upload: failed to load configuration");
                return;
            }

            if (result)
            {
                // CheckFileHash returns false when no hash could be computed; the out value tells
                // whether the computed hash matches.
                if (CheckFileHash(tmpFileName, request.Hash, out var isValidHash))
                {
                    if (isValidHash)
                    {
                        _logger.LogInformation("File upload session {Id}: hash checked successfully!", sessionId);
                        var storageFilePath = GetStorageFilePath(configuration, request.Hash);
                        try
                        {
                            // Overwrite is true, so a file already stored under the same hash is
                            // replaced, and identical uploads share one stored file.
                            File.Move(tmpFileName, storageFilePath, true);
                            // The chat is notified only after the move succeeds; a failure in
                            // either step is logged by the catch below.
                            await NotifyChatAboutUploadedFile(request.RoomId, userId, request.Name, request.Size, request.Hash);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "File upload session {Id}: failed to store file", sessionId);
                            File.Delete(tmpFileName);
                        }
                    }
                    else
                    {
                        _logger.LogError("File upload session {Id}: incorrect hash", sessionId);
                        File.Delete(tmpFileName);
                    }
                }
                else
                {
                    _logger.LogError("File upload session {Id}: failed to check file hash", sessionId);
                    File.Delete(tmpFileName);
                }
            }
            else
            {
                _logger.LogError("File upload session {Id}: failed", sessionId);
                File.Delete(tmpFileName);
            }

            // After removal, late chunks for this id are ignored by OnDataReceive.
            _uploadSessions.Remove(sessionId);
        }

        /// <summary>
        /// Has no asynchronous work, so it returns a completed task to match the session's
        /// completion callback signature.
        /// </summary>
        private Task FileDownloadFinished(Guid sessionId, bool result)
        {
            if (result)
            {
                _logger.LogInformation("File download session {Id}: finished", sessionId);
            }
            else
            {
                _logger.LogError("File download session {Id}: failed", sessionId);
            }

            _downloadSessions.Remove(sessionId);
            return Task.CompletedTask;
        }

        private async Task NotifyChatAboutUploadedFile(Guid room, Guid userId, string fileName, ulong fileSize, string fileHash)
        {
            var publishData = new ChatAttachmentUploadedEvent
            {
                RoomId = room,
                UserId = userId,
                FileName = fileName,
                FileSize = fileSize,
                FileHash = fileHash,
            };
            // The event goes to the local server through the messaging service rather than
            // directly to chat clients.
            await _messagingService.PublishToLocalServerAsync(publishData);
        }

        /// <summary>
        /// Returns uppercase hex, 64 characters for SHA-256, or null when the file is empty or
        /// cannot be read.
        /// </summary>
        private string? GetFileHash(string file)
        {
            try
            {
                var fileInfo = new FileInfo(file);
                // Empty files yield null, so CheckFileHash treats them as a hash failure; a
                // missing file makes Length throw, which the catch below also turns into null.
                if (fileInfo.Length <= 0)
                {
                    return null;
                }

                using var sha256 = SHA256.Create();
                using var stream = File.OpenRead(file);
                return Convert.ToHexString(sha256.ComputeHash(stream));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to calculate file hash");
                return null;
            }
        }

        private bool CheckFileHash(string file, string expectedHash, out bool value)
        {
            var calculatedHash = GetFileHash(file);
            if (string.IsNullOrEmpty(calculatedHash))
            {
                value = false;
                return false;
            }

            // The comparison ignores case because Convert.ToHexString produces uppercase while the
            // client may send lowercase hex.
            value = string.Equals(expectedHash, calculatedHash, StringComparison.OrdinalIgnoreCase);
            return true;
        }
    }
}
