/*
 * Coordinates chat attachment transfers between signaling connections and the attachment storage
 * folder, in a different way on each server type. On OS1 servers, uploads and downloads run as
 * in-memory FileTransferSession objects fed by socket data and acknowledgements. On DS servers,
 * device transfers are handed to the DS service client, tracked as FileTransferData records in a
 * data provider and a memory cache, and advanced by progress events. A finished upload is checked
 * against its SHA-256 hash, renamed to that hash and announced to the room. Per-room session
 * indexes let room closure and participant departure cancel matching sessions, and failures after
 * a start response reach the user as FILE_PROGRESS events.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Security.Cryptography;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Models;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Enums;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Acknowledge;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using RpcModel = Dratavo.MobiControl.Integration.DorriRo.RPC.Model;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.FileTransfer
{
    /// <summary>
    /// This class implements <see cref="IFileTransferService" />.
    /// </summary>
    public class FileTransferService : IFileTransferService
    {
        private readonly ILogger<FileTransferService> _logger;
        private readonly FileTransferSettings _fileTransferSettings;
        private readonly IConfigurationService _configurationService;
        private readonly IFileTransferDataProvider _fileTransferDataProvider;
        /// <summary>
        /// In-memory OS1 sessions keyed by session id, holding both uploads and downloads; the
        /// session's IsSender flag tells them apart. Entries are added when a session starts and
        /// removed when it is cancelled, finishes or its room closes.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, FileTransferSession> _fileTransferSessions = [];
        /// <summary>
        /// Upload session ids per room, with each inner dictionary used as a concurrent set whose
        /// byte value is ignored. A room's inner set is dropped when its last upload finishes with
        /// a request, or all at once when the room closes.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, byte>> _transferSessionsPerRoom = new();
        /// <summary>
        /// Uses the same set-per-room layout as the upload index, but holds download sessions;
        /// archive downloads, which have no room id, are never added.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, byte>> _downloadSessionsPerRoom = new();
        private readonly IMessagingService _messagingService;
        private readonly IRoomServiceClient _roomServiceClient;
        private readonly IParticipantService _participantService;
        private readonly IConnectionManager _connectionManager;
        private readonly string _os1ServerId;
        private readonly SignalingServerType _serverType;
        private readonly IMcDsServiceClient _dsServiceClient;
        private readonly IMemoryCacheWrapper _memoryCacheWrapper;
        private readonly IDirectoryAccessorService _directoryAccessor;
        /// <summary>
        /// Expiration given to the memory cache for FileTransferData entries; once an entry has
        /// expired, the next progress event reads through the data provider again.
        /// </summary>
        private readonly TimeSpan _fileTransferCacheExpiration = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Prefix of memory-cache keys, which are this prefix followed by the session Guid. Every
        /// call site builds the key the same way, so removals match additions.
        /// </summary>
        private const string TransferSessionCacheKey = "TransferSession.";
        /// <summary>
        /// Loaded lazily by the first start request and replaced by UpdateAttachmentsSettings.
        /// CheckUploadRequest reads it with a null-forgiving operator, so it must be loaded before
        /// validation runs.
        /// </summary>
        private AttachmentsConfiguration? _attachmentsConfiguration;
        /// <summary>
        /// Guards _transferPerSessionProgressPending, which is a plain Dictionary. Its count of one
        /// makes it act as a mutex, and both the writers and the flush in UpdateSessionsProgress
        /// take it.
        /// </summary>
        private readonly SemaphoreSlim _progressLocker = new(1);
        /// <summary>
        /// Latest (blocksTransferred, totalBlocks) pair per DS session still waiting to be
        /// persisted. A later update for the same session overwrites the earlier one, so only the
        /// last counts reach the data provider. UpdateSessionsProgress swaps in a fresh dictionary
        /// instead of clearing this one.
        /// </summary>
        private Dictionary<Guid, (int, int)> _transferPerSessionProgressPending = [];
        /// <summary>
        /// Maps a device session id to its user only while StartUploadSession or
        /// StartDownloadSession runs for it. Progress events that find no cached or stored record
        /// during that window can still be forwarded to the device user.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Guid> _mcTransferUserPerSessionId = [];

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferService"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="fileTransferSettings">The file transfer settings.</param>
        /// <param name="configurationService">The configuration service.</param>
        /// <param name="fileTransferDataProvider">The file transfer data provider.</param>
        /// <param name="messagingService">The messaging service.</param>
        /// <param name="roomServiceClient">The room service client.</param>
        /// <param name="participantService">The participant service</param>
        /// <param name="connectionManager">The connection manager.</param>
        /// <param name="signalingServerInfoProvider">The signaling server info provider.</param>
        /// <param name="dsServiceClient">The Mobicontrol's directory service client.</param>
        /// <param name="directoryAccessorService">FileSystem access abstraction.</param>
        /// <param name="memoryCacheWrapper">Wrapped class which represents an in-memory cache.</param>
        /// <exception cref="ArgumentNullException"><paramref name="logger"/>, <paramref name="fileTransferSettings"/>, <paramref name="configurationService"/>, <paramref name="fileTransferDataProvider"/>, <paramref name="messagingService"/>, <paramref name="connectionManager"/>, <paramref name="signalingServerInfoProvider"/> or <paramref name="directoryAccessorService"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="fileTransferSettings"/> contains incorrect values:\n- <c>fileTransferSettings.AcknowledgementWindow</c> is set to a value less than <c>1</c>\n- <c>fileTransferSettings.MinChunkSize</c> is set to a value less than <c>100</c>\n- <c>fileTransferSettings.MaxChunkSize</c> is set to a value less than <c>fileTransferSettings.MinChunkSize</c>.</exception>
        public FileTransferService(ILogger<FileTransferService> logger,
            IOptions<FileTransferSettings> fileTransferSettings,
            IConfigurationService configurationService,
            IFileTransferDataProvider fileTransferDataProvider,
            IMessagingService messagingService,
            IRoomServiceClient roomServiceClient,
            IParticipantService participantService,
            IConnectionManager connectionManager,
            ISignalingServerInfoProvider signalingServerInfoProvider,
            IMcDsServiceClient dsServiceClient,
            IDirectoryAccessorService directoryAccessorService,
            IMemoryCacheWrapper memoryCacheWrapper)
        {
            ArgumentNullException.ThrowIfNull(logger);
            ArgumentNullException.ThrowIfNull(fileTransferSettings);
            ArgumentNullException.ThrowIfNull(configurationService);
            ArgumentNullException.ThrowIfNull(fileTransferDataProvider);
            ArgumentNullException.ThrowIfNull(messagingService);
            ArgumentNullException.ThrowIfNull(connectionManager);
            ArgumentNullException.ThrowIfNull(signalingServerInfoProvider);
            ArgumentNullException.ThrowIfNull(directoryAccessorService);

            _logger = logger;
            _configurationService = configurationService;
            _fileTransferDataProvider = fileTransferDataProvider;
            _messagingService = messagingService;
            _roomServiceClient = roomServiceClient;
            _participantService = participantService;
            _connectionManager = connectionManager;
            // Passed with each record added through AddAsync and with each DeleteByPidAsync call
            // made when a connection leaves.
            _os1ServerId = signalingServerInfoProvider.GetServerId();
            _serverType = signalingServerInfoProvider.ServerType;
            _dsServiceClient = dsServiceClient;
            _memoryCacheWrapper = memoryCacheWrapper;
            _directoryAccessor = directoryAccessorService;

            // CheckSettings validates the options value and returns a copy. In the stored copy,
            // RoomKeepAliveMs is raised to at least 10 000 ms.
            _fileTransferSettings = CheckSettings(fileTransferSettings.Value);

            // Only DS servers subscribe to device progress events and to connection departures, so
            // device-session cleanup is wired up here and nowhere else.
            if (_serverType == SignalingServerType.DS)
            {
                _dsServiceClient.FileTransferProgress += _dsServiceClient_OnFileTransferProgress;

                _connectionManager.UserLeft.SubscribeAsyncConcurrent(async (connectionLeftEntity) =>
                {
                    // The wrapper logs an exception thrown by the handler instead of letting it
                    // escape the subscription.
                    await SafeOperation.ExecuteSafeAsync(
                        async () => await OnConnectionRemovedAsync(connectionLeftEntity),
                        e => _logger.LogError(e, "Error while processing UserLeft event"));
                });
            }
        }

        /// <inheritdoc />
        public async Task StartUploadSession(
            ISignalingConnection connection,
            FileUploadRequest request,
            Func<FileUploadResponse?, Task> successfulResponse)
        {
            ArgumentNullException.ThrowIfNull(connection);
            ArgumentNullException.ThrowIfNull(connection.UserId);
            ArgumentNullException.ThrowIfNull(request);
            ArgumentNullException.ThrowIfNull(successfulResponse);

            // Holds the storage-folder access context for the whole method, including the
            // existence check and temp folder creation; it is disposed when the method returns.
            using var dirContext = _directoryAccessor.AccessStorageFolder();

            // The ??= loads the configuration once. Later changes take effect only through
            // UpdateAttachmentsSettings.
            _attachmentsConfiguration ??= await GetAttachmentsConfigurationAsync();

            var isDevice = connection.User.Type == ParticipantType.Device;

            // Validation runs before any response is sent, so its FileTransferFailedException
            // reaches the caller directly instead of becoming a FILE_PROGRESS failure.
            CheckUploadRequest(request, isDevice);

            // If file already exists - reply immediately
            if (CheckIfFileAlreadyExists(request))
            {
                // Stored files are named by their hash, so an existing file with this hash already
                // holds the content. The client gets a null response, no session is created and
                // the attachment is announced at once. CheckIfFileAlreadyExists has already
                // refreshed that file's last write time.
                _logger.LogDebug("Attachment {Name}: file already exists", request.Name);
                await successfulResponse(null);

                await OnAttachmentUploadedAsync(request.RoomId, connection.UserId.Value, request.Name, request.Size,
                    request.Hash);

                // Update room last activity time
                await UpdateRoomActivityTimeAsync(connection, request.RoomId);
                return;
            }

            var sessionId = Guid.NewGuid();
            // Devices get no chunk size or acknowledgement window, because their transfer runs
            // through the DS service. Other clients get the smaller of the requested and
            // configured maximum, e.g. ChunkMax 65536 with MaxChunkSize 32768 gives 32768.
            // Validation already ensured ChunkMax is at least MinChunkSize, so the result never
            // falls below it.
            var response = new FileUploadResponse
            {
                Id = sessionId,
                Chunk = isDevice ? null : Math.Min(request.ChunkMax!.Value, _fileTransferSettings.MaxChunkSize),
                AckWindow = isDevice ? null : AcknowledgementWindow
            };
            // The response is sent before the session exists. Any failure from here on is
            // therefore reported as a FILE_PROGRESS failure for the new session id rather than
            // thrown.
            await successfulResponse(response);

            try
            {
                // Update room last activity time
                await _roomServiceClient.UpdateActivityTime(request.RoomId);
                await UpdateRoomActivityTimeAsync(connection, request.RoomId);

                EnsureAttachmentTempFolderExist();

                if (isDevice)
                {
                    // Registered before StartMcUploadSession so progress events arriving during
                    // the DS call can be routed to the user. The finally block removes the entry
                    // when the method ends, whatever the outcome.
                    _mcTransferUserPerSessionId.TryAdd(sessionId, connection.UserId.Value);

                    await StartMcUploadSession(connection, request, sessionId);
                }
                else
                {
                    // Chunk and AckWindow are non-null here because they are only null for
                    // devices. After either start succeeds, the session id is added to the room's
                    // upload set, so room closure only meets sessions that actually started.
                    StartOs1UploadSession(connection, request, sessionId, response.Chunk.Value, response.AckWindow.Value);
                }

                // Add session to room
                _transferSessionsPerRoom
                    .GetOrAdd(request.RoomId, _ => [])
                    .TryAdd(sessionId, default);
            }
            catch (FileTransferFailedException ex)
            {
                _logger.LogError(ex, "Failed to start upload session: got error ({ErrorCode}): {ErrorMessage}",
                    ex.ErrorCode, ex.Message);
                // FileTransferFailedException carries its own error code to the user; any other
                // exception is reported as InternalError in the next handler.
                await CancelFileTransferToTechnician(sessionId, connection.User.UserId, ex.ErrorCode);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start upload session");
                await CancelFileTransferToTechnician(sessionId, connection.User.UserId, ErrorCode.InternalError);
            }
            finally
            {
                if (isDevice)
                    _mcTransferUserPerSessionId.TryRemove(sessionId, out _);
            }
        }

        /// <inheritdoc />
        public async Task StartDownloadSession(
            ISignalingConnection connection,
            FileDownloadRequest request,
            ChatAttachment attachment,
            Guid? roomId,
            Func<FileDownloadResponse?, Task> successfulResponse)
        {
            ArgumentNullException.ThrowIfNull(connection);
            ArgumentNullException.ThrowIfNull(connection.UserId);
            ArgumentNullException.ThrowIfNull(request);
            ArgumentNullException.ThrowIfNull(attachment);
            ArgumentNullException.ThrowIfNull(successfulResponse);

            using var dirContext = _directoryAccessor.AccessStorageFolder();

            _attachmentsConfiguration ??= await GetAttachmentsConfigurationAsync();

            var isDevice = connection.User.Type == ParticipantType.Device;

            // On success, fileName receives the storage path of the attachment, which is named by
            // its hash; the check throws if that file is missing.
            CheckDownloadRequest(request, attachment, isDevice, out var fileName);

            // Send response with session Id
            var sessionId = Guid.NewGuid();
            var response = new FileDownloadResponse
            {
                Id = sessionId,
                Name = attachment.Name,
                Size = attachment.Size,
                Hash = attachment.Hash,
                Chunk = isDevice ? null : Math.Min(request.ChunkMax!.Value, _fileTransferSettings.MaxChunkSize),
                AckWindow = isDevice ? null : AcknowledgementWindow
            };
            // As with uploads, the response goes out before the session is created, and later
            // failures become FILE_PROGRESS failures.
            await successfulResponse(response);

            try
            {
                // Update room last activity time
                if (roomId.HasValue)
                {
                    // roomId is null for archive downloads, which skip both activity updates and
                    // the room index.
                    await _roomServiceClient.UpdateActivityTime(roomId.Value);
                    await UpdateRoomActivityTimeAsync(connection, roomId.Value);
                }

                if (isDevice)
                {
                    // Device downloads need a room; without one the transfer is refused with
                    // RoomClosed.
                    if (!roomId.HasValue)
                        throw new FileTransferFailedException(ErrorCode.RoomClosed,
                            HttpStatusCode.BadRequest, "Devices not allowed to download from archive rooms");

                    _mcTransferUserPerSessionId.TryAdd(sessionId, connection.UserId.Value);

                    await StartMcDownloadSession(connection, request, roomId, sessionId, fileName);
                }
                else
                {
                    // fileName is non-null here because CheckDownloadRequest either sets it to an
                    // existing file or throws.
                    StartOs1DownloadSession(connection, roomId, sessionId, response.Chunk.Value,
                        response.AckWindow.Value, fileName!, attachment.Size);
                }

                // Only downloads with a room are indexed, so only they can be found when that room
                // closes.
                if (roomId.HasValue)
                {
                    // Add session to room
                    _downloadSessionsPerRoom
                        .GetOrAdd(roomId.Value, _ => [])
                        .TryAdd(sessionId, default);
                }
            }
            catch (FileTransferFailedException ex)
            {
                _logger.LogError(ex, "Failed to start download session: got error ({ErrorCode}): {ErrorMessage}",
                    ex.ErrorCode, ex.Message);
                await CancelFileTransferToTechnician(sessionId, connection.User.UserId, ex.ErrorCode);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start download session");
                await CancelFileTransferToTechnician(sessionId, connection.User.UserId, ErrorCode.InternalError);
            }
            finally
            {
                if (isDevice)
                    _mcTransferUserPerSessionId.TryRemove(sessionId, out _);
            }
        }

        /// <inheritdoc />
        public async Task CancelSession(ISignalingConnection connection, Guid sessionId)
        {
            ArgumentNullException.ThrowIfNull(connection);
            ArgumentNullException.ThrowIfNull(connection.UserId);
            var userId = connection.UserId.Value;

            // Device sessions live as records in the data provider and other sessions in the
            // in-memory map, so ownership is checked against whichever one holds the session.
            if (connection.User.Type == ParticipantType.Device)
            {
                // GetFileTransferDataAsync calls DeleteAsync with the caller's id and returns the
                // record; null means the session is unknown. A record owned by another user is
                // refused with Forbidden.
                var data = await GetFileTransferDataAsync(sessionId, userId);
                if (data == null)
                    throw new FileTransferFailedException(ErrorCode.InvalidSessionId, HttpStatusCode.NotFound);

                if (userId != data.UserId)
                    throw new FileTransferFailedException(ErrorCode.SessionOwnedByAnotherUser, HttpStatusCode.Forbidden,
                        "Session belongs to another user");

                await _dsServiceClient.CancelFileTransfer(connection.User.ExternalId, data.SessionId, data.DsSessionId);
            }
            else
            {
                if (!_fileTransferSessions.TryGetValue(sessionId, out var session))
                    throw new FileTransferFailedException(ErrorCode.InvalidSessionId, HttpStatusCode.NotFound);

                if (userId != session.OwnerPid)
                    throw new FileTransferFailedException(ErrorCode.SessionOwnedByAnotherUser, HttpStatusCode.Forbidden,
                        "Session belongs to another user");

                // The session leaves the map before disposal, so no further data or
                // acknowledgements are routed to it.
                _fileTransferSessions.TryRemove(sessionId, out _);
                session.Dispose();
            }
            
            _logger.LogDebug("Cancelled file transfer session Id = {SessionId} (pid = {Pid})", sessionId, userId);

            // Remove temp file
            using var dirContext = _directoryAccessor.AccessStorageFolder();
            // Upload sessions are given the <sessionId>.tmp path, while download sessions are
            // given the stored attachment path. For downloads this path does not normally exist,
            // and File.Delete does nothing for a missing file.
            File.Delete(GetSessionFileName(sessionId));
        }

        /// <inheritdoc />
        public async Task OnDataReceive(ISignalingConnection connection, Guid sessionId, long chunkIdx, byte[] data, int index, int size)
        {
            // Chunks for unknown or already removed sessions are dropped silently. Otherwise the
            // chunk index, buffer slice and size go to the session unchanged.
            if (_fileTransferSessions.TryGetValue(sessionId, out var session))
            {
                await session.ProceedData(chunkIdx, data, index, size);
            }
        }
    
        /// <inheritdoc />
        public async Task OnAckReceive(ISignalingConnection connection, Guid sessionId, long chunkIdx)
        {
            // As with data, acknowledgements for sessions no longer in the map are ignored.
            if (_fileTransferSessions.TryGetValue(sessionId, out var session))
            {
                await session.ProceedAcknowledgement(chunkIdx);
            }
        }
        
        /// <inheritdoc />
        public async Task OnNackReceive(ISignalingConnection connection, Guid sessionId, long[] chunks)
        {
            // The chunk index list goes to the session as received; unknown sessions are ignored.
            if (_fileTransferSessions.TryGetValue(sessionId, out var session))
            {
                await session.ProceedNonAcknowledgement(chunks);
            }
        }

        /// <inheritdoc />
        public async Task<FileTransferSessionsResponse> GetDeviceFileTransferSessions(Guid userId)
        {
            // Reads the device's stored records. A record counts as an upload when it holds a
            // serialized upload request, which only StartMcUploadSession stores.
            var sessions =
                await _fileTransferDataProvider.GetByDeviceAsync(userId);

            var data = new List<FileTransferSessionModel>();
            foreach (var session in sessions)
            {
                data.Add(new FileTransferSessionModel
                {
                    SessionId = session.SessionId,
                    RoomId = session.RoomId,
                    IsUpload = !string.IsNullOrEmpty(session.UploadRequest),
                    BlocksTransferred = session.BlocksTransferred,
                    TotalBlocks = session.TotalBlocks
                });
            }

            return new FileTransferSessionsResponse
            {
                Sessions = data
            };
        }

        /// <inheritdoc />
        public async Task<bool> UpdateSessionsProgress(CancellationToken cancellationToken)
        {
            try
            {
                // A cancelled wait means nothing was flushed, which is reported as false.
                await _progressLocker.WaitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            // With nothing pending, the lock is released and false tells the caller that no work
            // was done.
            if (_transferPerSessionProgressPending.Count <= 0)
            {
                _progressLocker.Release();
                return false;
            }

            // The pending dictionary is swapped for an empty one under the lock and written
            // outside it, so progress events can keep queueing while the provider updates run.
            // E.g. two queued sessions produce two UpdateAsync calls and a true result.
            var transfer = _transferPerSessionProgressPending;
            _transferPerSessionProgressPending = [];
            _progressLocker.Release();

            foreach (var (sessionId, (blocksTransferred, totalBlocks)) in transfer)
            {
                await _fileTransferDataProvider.UpdateAsync(sessionId, blocksTransferred, totalBlocks, cancellationToken);
            }

            return true;
        }

        /// <inheritdoc />
        public async Task UpdateAttachmentsSettings()
        {
            // Reloads every time it is called, unlike the ??= in the start methods.
            _attachmentsConfiguration = await GetAttachmentsConfigurationAsync();
        }
        
        /// <inheritdoc />
        public async Task OnRoomClosed(Guid roomId)
        {
            var cancelTasks = new List<Task>();

            // TryRemove detaches the room's upload set, so later finishes no longer find it, and
            // every session in it is cancelled.
            if (_transferSessionsPerRoom.TryRemove(roomId, out var transfersInRoom))
            {
                foreach (var sessionId in transfersInRoom.Keys)
                {
                    cancelTasks.Add(OnRoomClosed(sessionId, isUpload: true));
                }
            }

            // Download sessions are cancelled only on DS servers, where they are device records.
            // On other servers the room's download set is still removed, but its in-memory
            // downloads are not cancelled here.
            if (_downloadSessionsPerRoom.TryRemove(roomId, out var downloadsInRoom) &&
                _serverType == SignalingServerType.DS)
            {
                foreach (var sessionId in downloadsInRoom.Keys)
                {
                    cancelTasks.Add(OnRoomClosed(sessionId, isUpload: false));
                }
            }

            // The cancellations run concurrently, and the method completes once all of them have
            // finished; one that fails faults the combined task.
            await Task.WhenAll(cancelTasks);
        }

        /// <inheritdoc />
        public async Task OnRoomParticipantRemoved(Guid roomId, Guid userId)
        {
            // Cancel sessions if admin device or technician left the room
            var participants = await _participantService.GetByIds([userId]);

            // Only the departing participant's type matters; an unknown id ends the method.
            var participant = participants.FirstOrDefault();
            if (participant is null)
            {
                return;
            }

            // On OS1, a departing technician loses the in-memory uploads and downloads they own in
            // this room; sessions of other owners are skipped.
            if (_serverType == SignalingServerType.OS1 &&
                participant.Type == ParticipantType.Technician)
            {
                var tasks = new List<Task>();
                if (_transferSessionsPerRoom.TryGetValue(roomId, out var transfersInRoom))
                {
                    foreach (var kvp in transfersInRoom)
                    {
                        var sessionId = kvp.Key;
                        // The room index can still hold ids of sessions that already left the map,
                        // so those are skipped.
                        if (!_fileTransferSessions.TryGetValue(sessionId, out var session))
                        {
                            continue;
                        }

                        if (session.OwnerPid != userId)
                            continue;

                        tasks.Add(CancelSession(session));
                    }
                }

                if (_downloadSessionsPerRoom.TryGetValue(roomId, out var downloadsInRoom))
                {
                    foreach (var kvp in downloadsInRoom)
                    {
                        var sessionId = kvp.Key;
                        if (!_fileTransferSessions.TryGetValue(sessionId, out var session))
                        {
                            continue;
                        }

                        if (session.OwnerPid != userId)
                            continue;

                        tasks.Add(CancelSession(session));
                    }
                }

                await Task.WhenAll(tasks);
            }

            // On DS, the departing device's records for this room are fetched and each transfer is
            // cancelled on the DS service.
            if (_serverType == SignalingServerType.DS &&
                participant.Type == ParticipantType.Device)
            {
                var sessions = await _fileTransferDataProvider
                    .GetByDeviceAsync(userId, roomId);

                // Records are fetched here rather than removed. RemoveSessionForDevice cancels
                // each DS transfer and then finishes its session.
                await Task.WhenAll(sessions.Select(data => RemoveSessionForDevice(data, participant)));
            }
        }

        #region Private methods

        /// <summary>
        /// Cancels one session of a closing room. An upload still in the in-memory map is disposed
        /// directly. Otherwise the session's record is taken from the data provider and cancelled
        /// on the DS service. In both cases the owner then gets a RoomClosed failure, and uploads
        /// are finished with CancelledDueToRoomClosed, which deletes the temp file.
        /// </summary>
        private async Task OnRoomClosed(Guid sessionId, bool isUpload)
        {
            Guid? userId;
            if (isUpload && _fileTransferSessions.TryRemove(sessionId, out var session))
            {
                session.Dispose();
                userId = session.OwnerPid;
            }
            else
            {
                // Reached for downloads and for uploads not held in memory; a missing record means
                // the session already ended.
                var data = await GetFileTransferDataAsync(sessionId);
                if (data == null)
                {
                    return;
                }

                userId = data.UserId;

                var participants = await _participantService.GetByIds([data.UserId]);
                var device = participants.FirstOrDefault();
                // Only device-owned records are cancelled on DS; for any other owner the method
                // returns without notifying anyone.
                if (device is null || device.Type != ParticipantType.Device)
                {
                    return;
                }

                var externalId = device.ExternalId;
                try
                {
                    // A DS cancellation failure is logged and does not stop the owner notification
                    // that follows.
                    await _dsServiceClient.CancelFileTransfer(externalId, data.SessionId, data.DsSessionId);
                    _logger.LogDebug(
                        "MC file transfer session {SessionId} (user {UserId} / {ExternalId}) cancelled on room close",
                        sessionId, userId, externalId);
                }
                catch (FileTransferFailedException ex)
                {
                    _logger.LogError(ex,
                        "Failed to cancel file transfer {SessionId}  (user {UserId} / {ExternalId}) on DS: {Error}",
                        sessionId, userId, externalId, ex.Message);
                }

                // Download records are also taken out of their room's download index.
                if (!isUpload)
                {
                    RemoveFileTransferSessionCache(data);
                }
            }

            if (userId.HasValue)
            {
                await CancelFileTransferToTechnician(sessionId, userId.Value, ErrorCode.RoomClosed);

                if (isUpload)
                {
                    // request is null here, so the hash check and room-index update are skipped:
                    // the temp file is deleted, and with notifyOnFailure off no second failure
                    // event is sent.
                    await OnFileUploadSessionFinishedAsync(sessionId, null, userId.Value,
                        FileTransferStatus.CancelledDueToRoomClosed);
                }
            }
        }

        /// <summary>
        /// Cancels one DS record of a device leaving a room. The DS transfer is cancelled, with a
        /// failure only logged, the device user gets OwnerLeftSession, and the session is finished
        /// with FailTechnicianLeftRoom.
        /// </summary>
        private async Task RemoveSessionForDevice(FileTransferData data, MellerexParticipant device)
        {
            // Null entries in the provider's result are skipped.
            if (data is null)
            {
                return;
            }

            var deviceId = device.Id;
            var deviceExternalId = device.ExternalId;

            var sessionId = data.SessionId;
            try
            {
                await _dsServiceClient.CancelFileTransfer(deviceExternalId, sessionId, data.DsSessionId);
                _logger.LogDebug(
                    "MC file transfer session {SessionId} (user {UserId} / {ExternalId}) cancelled on device left room",
                    sessionId, deviceId, deviceExternalId);
            }
            catch (FileTransferFailedException ex)
            {
                _logger.LogError(ex,
                    "Failed to cancel file transfer {SessionId}  (device {UserId} / {ExternalId}) on DS: {Error}",
                    sessionId, deviceId, deviceExternalId, ex.Message);
            }

            await CancelFileTransferToTechnician(sessionId, deviceId,
                ErrorCode.OwnerLeftSession);
            await SetFileTransferSessionStatus(data,
                FileTransferStatus.FailTechnicianLeftRoom);
        }

        /// <summary>
        /// Cancels an in-memory session owned by a departing technician, notifying the owner with
        /// OwnerLeftSession before disposal. Sender sessions are downloads and only leave the map.
        /// Receiver sessions are uploads, finished without a request, so only their temp file is
        /// deleted.
        /// </summary>
        private async Task CancelSession(FileTransferSession session)
        {
            await CancelFileTransferToTechnician(session.SessionId, session.OwnerPid,
                ErrorCode.OwnerLeftSession);
            session.Dispose();

            if (session.IsSender)
            {
                await OnFileDownloadSessionFinishedAsync(session.SessionId,
                    FileTransferStatus.FailTechnicianLeftRoom);
            }
            else
            {
                await OnFileUploadSessionFinishedAsync(session.SessionId, null, session.OwnerPid,
                    FileTransferStatus.FailTechnicianLeftRoom);
            }

            _logger.LogDebug("Cancelled file transfer {SessionId} as technician {UserId} left the room",
                session.SessionId, session.OwnerPid);
        }

        /// <summary>
        /// Finishes a DS record according to its type. Records with a serialized upload request are
        /// uploads: they go through OnFileUploadSessionFinishedAsync with the parsed request, so a
        /// successful one is hash-checked and published. Records without one are downloads and only
        /// leave the room's download index.
        /// </summary>
        private async Task SetFileTransferSessionStatus(FileTransferData session, FileTransferStatus fileTransferStatus)
        {
            if (!string.IsNullOrEmpty(session.UploadRequest))
            {
                FileUploadRequest? request = default;
                if (JsonHelper.TryDeserialize(session.UploadRequest, out request))
                {
                    await OnFileUploadSessionFinishedAsync(session.SessionId, request, session.UserId,
                        fileTransferStatus);
                }
                else
                {
                    // When the request cannot be parsed, only the error is logged; the temp file
                    // and the room-index entry are left untouched.
                    _logger.LogError("Failed to parse Upload Request: {Request}", session.UploadRequest);
                }
            }
            else
            {
                RemoveFileTransferSessionCache(session);
            }
        }
        
        /// <summary>
        /// Throws for a null value, an acknowledgement window below 1, a minimum chunk below 100,
        /// or a maximum below the minimum. The returned copy raises RoomKeepAliveMs to at least 10
        /// 000: e.g. 3000 becomes 10000 while 30000 stays. The keep-alive timers therefore never
        /// fire more than once every ten seconds.
        /// </summary>
        private FileTransferSettings CheckSettings(FileTransferSettings? fileTransferSettings)
        {
            ArgumentNullException.ThrowIfNull(fileTransferSettings, nameof(fileTransferSettings));
            ArgumentOutOfRangeException.ThrowIfLessThan(fileTransferSettings.AcknowledgementWindow, 1, $"{nameof(fileTransferSettings)}.{nameof(fileTransferSettings.AcknowledgementWindow)}");
            ArgumentOutOfRangeException.ThrowIfLessThan(fileTransferSettings.MinChunkSize, 100, $"{nameof(fileTransferSettings)}.{nameof(fileTransferSettings.MinChunkSize)}");
            ArgumentOutOfRangeException.ThrowIfLessThan(fileTransferSettings.MaxChunkSize, fileTransferSettings.MinChunkSize, $"{nameof(fileTransferSettings)}.{nameof(fileTransferSettings.MaxChunkSize)}");

            return new FileTransferSettings
            {
                MinChunkSize = fileTransferSettings.MinChunkSize,
                MaxChunkSize = fileTransferSettings.MaxChunkSize,
                AcknowledgementWindow = fileTransferSettings.AcknowledgementWindow,
                RoomKeepAliveMs = int.Max(fileTransferSettings.RoomKeepAliveMs, 10_000),
            };
        }

        /// <summary>
        /// Temp file of an upload, "&lt;sessionId&gt;.tmp" in the attachment storage folder. A
        /// verified upload renames it to the hash-named file.
        /// </summary>
        private string GetSessionFileName(Guid sessionId)
        {
            return Path.Combine(GetAttachmentStorageFolder(), $"{sessionId}.tmp");
        }

        private int AcknowledgementWindow => _fileTransferSettings.AcknowledgementWindow;

        /// <summary>
        /// Stored attachments are named only by their hash, so uploads and downloads both pass the
        /// hash here rather than the display name.
        /// </summary>
        private string GetAttachmentFileName(string fileName)
        {
            return Path.Combine(GetAttachmentStorageFolder(), fileName);
        }

        /// <summary>
        /// Removes the session's record through DeleteAsync, returns it and drops its cache entry.
        /// With a user id, the cache entry is dropped only when no record came back or the record
        /// belongs to that user; a different user's call leaves the owner's cache entry in place.
        /// </summary>
        private async Task<FileTransferData?> GetFileTransferDataAsync(
            Guid sessionId,
            Guid? userId = default)
        {
            var sessionData =
                await _fileTransferDataProvider.DeleteAsync(sessionId, userId);
            if (userId is null
                || sessionData is null
                || sessionData.UserId == userId)
            {
                _memoryCacheWrapper.Remove(TransferSessionCacheKey + sessionId);
            }

            return sessionData;
        }

        /// <summary>
        /// Stores the record with this server's id and caches the returned copy for the expiration
        /// period, so progress events can update it without a provider call. A null result is not
        /// cached.
        /// </summary>
        private async Task<FileTransferData?> AddFileTransferDataAsync(FileTransferData session)
        {
            var sessionData = await _fileTransferDataProvider.AddAsync(session, _os1ServerId);
            if (sessionData != null)
            {
                await _memoryCacheWrapper.SetValue(GetCacheKeyFromFileTransferSessionId(session.SessionId),
                    sessionData, _fileTransferCacheExpiration);
            }

            return sessionData;
        }

        /// <summary>
        /// Deletes the user's records through DeleteByPidAsync with this server's id and drops
        /// their cache entries. The deleted records are returned so their DS transfers can be
        /// cancelled.
        /// </summary>
        private async Task<IList<FileTransferData>> CancelFileTransferByConnection(Guid userId)
        {
            var response = await _fileTransferDataProvider.DeleteByPidAsync(userId, _os1ServerId);

            foreach (var fileTransferData in response)
            {
                _memoryCacheWrapper.Remove(TransferSessionCacheKey + fileTransferData.SessionId);
            }

            return response;
        }

        /// <summary>
        /// Throws FileTransferFailedException for the first rule that fails: attachments disabled,
        /// size zero or less, missing hash, hash with invalid file-name characters or "..", size
        /// above the configured maximum, ChunkMax missing or below MinChunkSize for non-devices,
        /// missing source path for devices, or an extension rejected by the list filter.
        /// </summary>
        private void CheckUploadRequest(FileUploadRequest request, bool isDevice)
        {
            if (!_attachmentsConfiguration!.Enabled)
            {
                _logger.LogError("Attachments disabled");
                throw new FileTransferFailedException(ErrorCode.AttachmentsDisabled,
                    HttpStatusCode.Forbidden, "Attachments disabled");
            }

            if (request.Size <= 0)
            {
                _logger.LogError("Empty file");
                throw new FileTransferFailedException(ErrorCode.EmptyFile,
                    HttpStatusCode.BadRequest, "Empty file");
            }

            if (string.IsNullOrEmpty(request.Hash))
            {
                _logger.LogError("Hash value is not set");
                throw new FileTransferFailedException(ErrorCode.HashMissing,
                    HttpStatusCode.BadRequest, "Hash value is not set");
            }

            // The hash becomes the stored file name, so characters invalid in file names and ".."
            // sequences are refused before it is combined with the storage folder path.
            if (request.Hash.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || request.Hash.Contains(".."))
            {
                _logger.LogError("Hash value is invalid");
                throw new FileTransferFailedException(ErrorCode.FileHashIsInvalid,
                    HttpStatusCode.BadRequest, "Hash value is invalid");
            }

            // A size equal to MaximumSizeBytes passes; one byte more is rejected.
            if (request.Size > _attachmentsConfiguration.MaximumSizeBytes)
            {
                _logger.LogError("Incorrect file size: {Size}", request.Size);
                throw new FileTransferFailedException(ErrorCode.FileTooLarge,
                    HttpStatusCode.BadRequest,
                    $"File is too big (max size {_attachmentsConfiguration.MaximumSizeBytes} bytes)");
            }

            if (!isDevice)
            {
                if (request.ChunkMax == null || request.ChunkMax < _fileTransferSettings.MinChunkSize)
                {
                    _logger.LogError("Incorrect ChunkMax value: {ChunkMax}", request.ChunkMax);
                    throw new FileTransferFailedException(ErrorCode.IncorrectChunkMax,
                        HttpStatusCode.BadRequest, "Incorrect ChunkMax value");
                }
            }

            if (isDevice)
            {
                if (string.IsNullOrEmpty(request.SrcPath))
                {
                    _logger.LogError("Source path not set");
                    throw new FileTransferFailedException(ErrorCode.SourcePathNotSet,
                        HttpStatusCode.BadRequest, "Source path not set");
                }
            }

            // Check file extension
            if (_attachmentsConfiguration.FilterState == AttachmentsFilterState.WhiteList)
            {
                // Path.GetExtension keeps the leading dot, e.g. "Report.PDF" gives ".PDF", which
                // must equal one comma-separated list entry, ignoring case. A name without an
                // extension gives an empty string. Any other filter state accepts every extension.
                var extension = Path.GetExtension(request.Name);
                if (!_attachmentsConfiguration.WhiteList.Split(',')
                        .Contains(extension, StringComparer.InvariantCultureIgnoreCase))
                {
                    _logger.LogError("File extension {Ext} is not in white list", extension);
                    throw new FileTransferFailedException(ErrorCode.FileTypeNotAllowed,
                        HttpStatusCode.BadRequest, "File type not allowed");
                }
            }
            else if (_attachmentsConfiguration.FilterState == AttachmentsFilterState.BlackList)
            {
                var extension = Path.GetExtension(request.Name);
                if (_attachmentsConfiguration.BlackList.Split(',')
                        .Contains(extension, StringComparer.InvariantCultureIgnoreCase))
                {
                    _logger.LogError("File extension {Ext} is in black list", extension);
                    throw new FileTransferFailedException(ErrorCode.FileTypeNotAllowed,
                        HttpStatusCode.BadRequest, "File type not allowed");
                }
            }
        }

        /// <summary>
        /// Checks the client's chunk maximum or the device's destination path, then requires the
        /// attachment's hash-named file to exist. fileName holds that path on success and is reset
        /// to null when the check throws.
        /// </summary>
        private void CheckDownloadRequest(FileDownloadRequest request, ChatAttachment attachment, bool isDevice, out string? fileName)
        {
            fileName = default;

            if (!isDevice)
            {
                if (request.ChunkMax == null || request.ChunkMax < _fileTransferSettings.MinChunkSize)
                {
                    _logger.LogError("Incorrect ChunkMax value");
                    throw new FileTransferFailedException(ErrorCode.IncorrectChunkMax,
                        HttpStatusCode.BadRequest, "Incorrect ChunkMax value");
                }
            }

            if (isDevice)
            {
                if (string.IsNullOrEmpty(request.DstPath))
                {
                    _logger.LogError("Destination path not set");
                    throw new FileTransferFailedException(ErrorCode.DestPathNotSet,
                        HttpStatusCode.BadRequest, "Destination path not set");
                }
            }

            // Source file name on server
            fileName = GetAttachmentFileName(attachment.Hash);
            if (!File.Exists(fileName))
            {
                _logger.LogError("Attachment file not found: {FileName}", fileName);
                fileName = default;
                throw new FileTransferFailedException(ErrorCode.FileToTransferNotFound,
                    HttpStatusCode.NotFound, "Attachment file not found");
            }
        }

        /// <summary>
        /// On a hit, the existing file's last write time is set to the current UTC time, so it
        /// reflects the latest upload of that content.
        /// </summary>
        private bool CheckIfFileAlreadyExists(FileUploadRequest request)
        {
            var fileName = GetAttachmentFileName(request.Hash);
            if (File.Exists(fileName))
            {
                File.SetLastWriteTimeUtc(fileName, DateTime.UtcNow);
                return true;
            }

            return false;
        }

        /// <summary>
        /// This function creates an upload session to load files from MC device.
        /// This function will be processed on DS server only.
        /// </summary>
        /// <param name="connection">Supplied signaling connection.</param>
        /// <param name="request">An upload request.</param>
        /// <param name="sessionId">New PID of the data transferring session.</param>
        private async Task StartMcUploadSession(
            ISignalingConnection connection,
            FileUploadRequest request,
            Guid sessionId)
        {
            // The DS service receives the device's source path and this session's temp file path.
            // The returned DS session id is stored so later cancellations can address the DS
            // transfer.
            var fileName = GetSessionFileName(sessionId);

            var dsSessionId = await _dsServiceClient.StartFileTransfer(connection.User.ExternalId,
                sessionId,
                request.SrcPath,
                fileName,
                isUpload: true);

            // The serialized request is kept so completion can hash-check and publish the file,
            // and so the record is recognised as an upload.
            var sessionData = new FileTransferData
            {
                SessionId = sessionId,
                DsSessionId = dsSessionId,
                UserId = connection.UserId!.Value,
                RoomId = request.RoomId,
                UploadRequest = JsonHelper.Serialize(request)
            };
            // The record is written only after the DS transfer has started. Until then, progress
            // can only be routed through _mcTransferUserPerSessionId.
            await AddFileTransferDataAsync(sessionData);
        }

        /// <summary>
        /// This function creates an upload session to transfer session from OS1 server.
        /// This function will be processed on OS1 server only.
        /// </summary>
        /// <param name="connection">Supplied signaling connection.</param>
        /// <param name="request">An upload request.</param>
        /// <param name="sessionId">New PID of the data transferring session.</param>
        /// <param name="chunkMax">Max chunk size.</param>
        /// <param name="ackWindow">Max count of unknowledged messages.</param>
        private void StartOs1UploadSession(
            ISignalingConnection connection,
            FileUploadRequest request,
            Guid sessionId,
            long chunkMax,
            int ackWindow)
        {
            var fileName = GetSessionFileName(sessionId);

            // Start timer to update room keep-alive
            var timer = new Timer(async o =>
            {
                await _roomServiceClient.UpdateActivityTime(request.RoomId);
            }, null, _fileTransferSettings.RoomKeepAliveMs, _fileTransferSettings.RoomKeepAliveMs);

            // The keep-alive timer created above first fires after RoomKeepAliveMs and repeats at
            // that period. It is disposed by the status callback, or by the catch if the session
            // cannot be created.
            try
            {
                // Create session on OS1 server
                async Task DataCallback(byte[] buffer, int offset, int count)
                {
                    await SendDataAsync(connection, buffer, offset, count);
                }

                async Task StatusCallback(FileTransferStatus result)
                {
                    timer.Dispose();
                    // notifyOnFailure is true, so a failed upload reaches the user with a mapped
                    // error code.
                    await OnFileUploadSessionFinishedAsync(sessionId, request, connection.UserId!.Value, result,
                        notifyOnFailure: true);
                    await _roomServiceClient.UpdateActivityTime(request.RoomId);
                }

                var session = new FileTransferSession(isSender: false,
                    connection.UserId!.Value, sessionId, chunkMax, request.Size, ackWindow,
                    fileName, DataCallback, StatusCallback);
                // Added only after construction succeeds. If the constructor throws, the timer is
                // disposed and the exception passes up to StartUploadSession.
                _fileTransferSessions.TryAdd(sessionId, session);

                _logger.LogDebug(
                    "Started new file upload session id = {SessionId} for connection cid = {Cid} (pid = {Pid})",
                    sessionId,
                    connection.ConnectionId, connection.UserId);
            }
            catch
            {
                timer.Dispose();
                throw;
            }
        }

        /// <summary>
        /// This function creates a download session to transfer files to MC device.
        /// This function runs on DS server only.
        /// </summary>      
        /// <param name="connection">Supplied signaling connection.</param>
        /// <param name="request">Download request.</param>
        /// <param name="roomId">Room Id</param>
        /// <param name="sessionId">New PID of the data transferring session.</param>
        /// <param name="srcFileName">Source file name.</param>
        private async Task StartMcDownloadSession(
            ISignalingConnection connection,
            FileDownloadRequest request,
            Guid? roomId,
            Guid sessionId,
            string? srcFileName)
        {

            // For device downloads, the source is the stored attachment path on the server and the
            // destination is the device path from the request.
            var dsSessionId = await _dsServiceClient.StartFileTransfer(connection.User.ExternalId,
                sessionId,
                srcFileName,
                request.DstPath,
                isUpload: false);

            var sessionData = new FileTransferData
            {
                SessionId = sessionId,
                DsSessionId = dsSessionId,
                UserId = connection.UserId!.Value,
                RoomId = roomId
            };
            await AddFileTransferDataAsync(sessionData);
        }

        /// <summary>
        /// This function creates an download session to transfer files to End User (TC).
        /// This function runs on OS1 server only.
        /// </summary>      
        /// <param name="connection">Supplied signaling connection.</param>
        /// <param name="roomId">Room Id.</param>
        /// <param name="sessionId">New PID of the data transferring session.</param>
        /// <param name="chunkMax">Max chunk size.</param>
        /// <param name="ackWindow">Max count of unknowledged messages.</param>
        /// <param name="srcFileName">Source file name.</param>
        /// <param name="fileSize">File size.</param>
        private void StartOs1DownloadSession(
            ISignalingConnection connection,
            Guid? roomId,
            Guid sessionId,
            long chunkMax,
            int ackWindow,
            string srcFileName,
            long fileSize)
        {
            // Start timer to update room keep-alive
            Timer? roomUpdateTimer = null;

            // Archive downloads have no room, so no keep-alive timer is created for them.
            if (roomId.HasValue)
            {
                roomUpdateTimer = new Timer(async o =>
                {
                    await _roomServiceClient.UpdateActivityTime(roomId.Value);
                }, null, _fileTransferSettings.RoomKeepAliveMs, _fileTransferSettings.RoomKeepAliveMs);
            }

            try
            {
                // Create session on OS1 server
                async Task DataCallback(byte[] buffer, int offset, int count)
                {
                    await SendDataAsync(connection, buffer, offset, count);
                }

                async Task StatusCallback(FileTransferStatus result)
                {
                    roomUpdateTimer?.Dispose();
                    // Download completion only logs the result and removes the session from the
                    // map.
                    await OnFileDownloadSessionFinishedAsync(sessionId, result);

                    if (roomId.HasValue)
                    {
                        await _roomServiceClient.UpdateActivityTime(roomId.Value);
                    }
                }

                var session = new FileTransferSession(isSender: true, connection.UserId!.Value,
                    sessionId, chunkMax, fileSize, ackWindow,
                    srcFileName, DataCallback, StatusCallback);
                _fileTransferSessions.TryAdd(sessionId, session);

                _logger.LogDebug(
                    "Started new file download session id = {SessionId} for connection cid = {Cid} (pid = {Pid})",
                    sessionId,
                    connection.ConnectionId, connection.UserId);
            }
            catch
            {
                roomUpdateTimer?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The DataCallback of each OS1 session forwards here, writing the buffer slice to the
        /// connection's socket.
        /// </summary>
        private static async Task SendDataAsync(ISignalingConnection connection, byte[] buffer, int offset, int count)
        {
            await connection.SocketWrapper.SendAsync(buffer, offset, count);
        }

        /// <summary>
        /// This handler is async void because it is an event handler. Every exception is caught
        /// here, since none could be observed by the code that raised the event.
        /// </summary>
        private async void _dsServiceClient_OnFileTransferProgress(object? sender,
            RpcModel.FileTransferProgress fileTransferProgress)
        {
            try
            {
                await OnMcFileTransferProgress(fileTransferProgress);
            }
            catch (Exception ex)
            {
                //catch exception to avoid crash when ConnectionManager invokes the DSServiceClient events with exception
                _logger.LogError(ex, "Failed to handle OnProgressMc event: got exception");
            }
        }

        /// <summary>
        /// Dispatches a DS progress event by status; an external transfer id that does not parse as
        /// a Guid causes the event to be ignored. In-progress events update the counts and notify
        /// the owner, success finishes the session, and every other status is treated as a failure
        /// caused by the device leaving.
        /// </summary>
        private async Task OnMcFileTransferProgress(RpcModel.FileTransferProgress fileTransferProgress)
        {
            ArgumentNullException.ThrowIfNull(fileTransferProgress, nameof(fileTransferProgress));

            if (Guid.TryParse(fileTransferProgress.ExternalTransferId, out var sessionId))
            {
                _logger.LogDebug("File transfer progress for session {SessionId}: status = {Status}, blocks sent {Transferred} of {Total}", 
                    sessionId, fileTransferProgress.Status, fileTransferProgress.BlocksTransferred, fileTransferProgress.TotalBlocks);

                FileTransferData? sessionData;
                switch (fileTransferProgress.Status)
                {
                    case RpcModel.FileTransferStatus.InProgress:
                        // Returns the cached or stored record. When neither has one, the temporary
                        // map filled by the start methods still lets the device user see progress.
                        sessionData = await IncrementBlocksTransferredInCacheAsync(sessionId,
                            fileTransferProgress.BlocksTransferred, fileTransferProgress.TotalBlocks);
                        if (sessionData != null)
                        {
                            await OnFileTransferBlockTransferredAsync(sessionData, FileTransferStatus.InProgress);
                        }
                        else if (_mcTransferUserPerSessionId.TryGetValue(sessionId, out var mcUserId))
                        {
                            await OnFileTransferBlockTransferredAsync(sessionId, mcUserId,
                                fileTransferProgress.BlocksTransferred, fileTransferProgress.TotalBlocks);
                        }

                        break;

                    case RpcModel.FileTransferStatus.FinishedWithSuccess:
                        // The record is removed when the transfer finishes. TotalBlocks is raised
                        // to at least 1 and BlocksTransferred set equal to it, e.g. 0 of 0 becomes
                        // 1 of 1, so the final progress always shows a complete transfer.
                        sessionData = await GetFileTransferDataAsync(sessionId);
                        if (sessionData != null)
                        {
                            sessionData.TotalBlocks = int.Max(sessionData.TotalBlocks, 1);
                            sessionData.BlocksTransferred = sessionData.TotalBlocks;
                            
                            await OnFileTransferBlockTransferredAsync(sessionData, FileTransferStatus.FinishedWithSuccess);
                            await SetFileTransferSessionStatus(sessionData,
                                FileTransferStatus.FinishedWithSuccess);
                        }

                        break;

                    default:
                        // The record is removed and its owner gets McDeviceLeftSession. The return
                        // skips the room keep-alive below.
                        sessionData = await GetFileTransferDataAsync(sessionId);
                        if (sessionData != null)
                        {
                            _logger.LogError(
                                "File transfer session failed: session ID = {SessionId}, device ID = {Pid}, status = {Status}",
                                sessionId,
                                sessionData.UserId, fileTransferProgress.Status);

                            await CancelFileTransferToTechnician(sessionId, sessionData.UserId, ErrorCode.McDeviceLeftSession);
                            await SetFileTransferSessionStatus(sessionData,
                                FileTransferStatus.CancelledDueToMcDeviceLeftSession);
                        }

                        return;
                }

                // Only in-progress and successful events reach this point. A known record with a
                // room refreshes that room's activity time.
                if (sessionData != null)
                {
                    // If session exists and it belongs to room, update room keep-alive
                    if (sessionData.RoomId != null)
                    {
                        await _roomServiceClient.UpdateActivityTime(sessionData.RoomId.Value);
                    }
                }
                else
                {
                    _logger.LogError("File transfer progress: session {SessionId} not found", sessionId);
                }
            }
        }

        /// <summary>
        /// On a cache hit, the cached object is updated in place and the counts are queued for the
        /// periodic flush, so frequent events do not each reach the provider. On a miss, the
        /// provider is updated at once and its result cached for later events. Null means the
        /// provider does not know the session.
        /// </summary>
        private async Task<FileTransferData?> IncrementBlocksTransferredInCacheAsync(Guid sessionId,
            int blocksTransferred, int totalBlocks)
        {
            var transferSession =
                _memoryCacheWrapper.GetValue<FileTransferData>(GetCacheKeyFromFileTransferSessionId(sessionId));

            if (transferSession == null)
            {
                transferSession = await _fileTransferDataProvider.UpdateAsync(sessionId, blocksTransferred, totalBlocks);

                if (transferSession != null) //temporarily setting up in cache to reduce db hits for the current flow.
                {
                    await _memoryCacheWrapper.SetValue(GetCacheKeyFromFileTransferSessionId(sessionId),
                        transferSession, _fileTransferCacheExpiration);
                }

                return transferSession;
            }

            transferSession.BlocksTransferred = blocksTransferred;
            transferSession.TotalBlocks = totalBlocks;

            await UpdateProgressToPersist(sessionId, blocksTransferred, totalBlocks);

            return transferSession;
        }

        /// <summary>
        /// Overwrites any earlier entry for the session, so only the latest counts are flushed.
        /// </summary>
        private async Task UpdateProgressToPersist(Guid sessionId, int blocksTransferred, int totalBlocks)
        {
            await _progressLocker.WaitAsync();
            _transferPerSessionProgressPending[sessionId] = (blocksTransferred, totalBlocks);
            _progressLocker.Release();
        }

        /// <summary>
        /// Removes the session from its room's download set and drops the set once it is empty, so
        /// a room with no downloads leaves no entry behind. Records without a room are ignored.
        /// </summary>
        private void RemoveFileTransferSessionCache(FileTransferData session)
        {
            var roomId = session.RoomId;
            if (roomId != null && _downloadSessionsPerRoom.TryGetValue(roomId.Value, out var downloadsInRoom))
            {
                downloadsInRoom.TryRemove(session.SessionId, out _);
                if (downloadsInRoom.IsEmpty)
                    _downloadSessionsPerRoom.TryRemove(roomId.Value, out _);
            }
        }

        /// <summary>
        /// Publishes a ChatAttachmentUploadedEvent on the local server, both for new uploads and
        /// for content that already existed.
        /// </summary>
        private async Task OnAttachmentUploadedAsync(Guid room, Guid userId, string fileName, long fileSize,
            string fileHash)
        {
            var message = new ChatAttachmentUploadedEvent
            {
                RoomId = room,
                UserId = userId,
                FileName = fileName,
                FileSize = fileSize,
                FileHash = fileHash
            };

            await _messagingService.PublishToLocalServerAsync(message);
        }

        /// <summary>
        /// Fetches the room's participants and sends them a PEER_ACK event of type
        /// UpdateActivityTime for this room, passing the sending user as end point together with
        /// its connection id.
        /// </summary>
        private async Task UpdateRoomActivityTimeAsync(ISignalingConnection connection, Guid roomId)
        {
            var peers = await _roomServiceClient.GetRoomParticipants(roomId);
            var messageEndPoint = new MessageEndPoint(connection.UserId);
            await _connectionManager.SendEventToPeersAsyncByUserId("PEER_ACK", peers, messageEndPoint,
                new PeerAcknowledgeMessage
                {
                    MessageType = PeerAcknowledgeMessageType.UpdateActivityTime,
                    ResourceId = roomId.ToString()!
                }, connection.ConnectionId);
        }

        /// <summary>
        /// Runs on DS when a connection leaves and handles only device participants. Their records
        /// on this server are deleted and each DS transfer cancelled; each cancellation failure is
        /// logged so the remaining ones still run.
        /// </summary>
        private async Task OnConnectionRemovedAsync(ConnectionLeftEntity connectionLeftEntity)
        {
            if (connectionLeftEntity?.UserId is null)
            {
                return;
            }

            var userId = connectionLeftEntity.UserId.Value;
            _logger.LogDebug("Handling connection closed: {UserId}", userId);

            var participants = await _participantService.GetByIds([userId]);
            var participant = participants.FirstOrDefault();
            if (participant is null || participant.Type != ParticipantType.Device)
            {
                return;
            }

            var sessions = await CancelFileTransferByConnection(userId);
            var externalId = participant.ExternalId;
            foreach (var data in sessions)
            {
                try
                {
                    await _dsServiceClient.CancelFileTransfer(externalId, data.SessionId, data.DsSessionId);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to cancel file transfer: got exception");
                }
            }
        }

        /// <summary>
        /// Completes an upload. On success, the temp file's SHA-256 must match the requested hash
        /// before the file is moved to its hash-named path, given permissions and published; a
        /// mismatch or an unreadable file deletes the temp file and notifies the user. On failure,
        /// the temp file is deleted and, with notifyOnFailure set, the status is mapped to an error
        /// code. Every path ends with session cleanup.
        /// </summary>
        private async Task OnFileUploadSessionFinishedAsync(Guid sessionId,
            FileUploadRequest? request,
            Guid userId,
            FileTransferStatus result,
            bool notifyOnFailure = false)
        {
            using var dirContext = _directoryAccessor.AccessStorageFolder();
            if (result == FileTransferStatus.FinishedWithSuccess)
            {
                _logger.LogDebug(
                    "File upload session {Id} finished with success; checking file hash", sessionId);
                var sessionFileName = GetSessionFileName(sessionId);
                // The shown callers always pass a request together with a success result, hence
                // the null-forgiving operator. GetAndCheckFileHash returns false when no hash
                // could be computed, e.g. for an empty or unreadable file.
                if (GetAndCheckFileHash(sessionFileName, request!.Hash, out var isFileHashSame))
                {
                    if (isFileHashSame)
                    {
                        _logger.LogInformation("File upload session {Id}: hash checked successfully!", sessionId);

                        var attachmentFileName = GetAttachmentFileName(request.Hash);
                        var renameFailed = false;
                        try
                        {
                            // overwrite replaces any existing file with the same hash name.
                            File.Move(sessionFileName, attachmentFileName, overwrite: true);
                            FilePermissionsUpdater.UpdateFile(
                                attachmentFileName,
                                FileSystemRights.ListDirectory
                                | FileSystemRights.CreateFiles
                                | FileSystemRights.AppendData
                                | FileSystemRights.ReadExtendedAttributes
                                | FileSystemRights.WriteExtendedAttributes
                                | FileSystemRights.ReadAttributes
                                | FileSystemRights.WriteAttributes
                                | FileSystemRights.ReadPermissions
                            );
                        } catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to rename uploaded file (session {SessionId}, file name {FileName}, file hash {FileHash}", 
                                sessionId, request.Name, request.Hash);
                            
                            // If destination file exists and hash is correct, then remove temp file
                            if (GetAndCheckFileHash(attachmentFileName, request.Hash, out var isDestFileHashSame) &&
                                isDestFileHashSame)
                            {
                                File.Delete(sessionFileName);
                            }
                            else
                            {
                                renameFailed = true;
                            }
                        }

                        if (!renameFailed)
                        {
                            try
                            {
                                // A publishing failure is logged but does not undo the stored
                                // file.
                                await OnAttachmentUploadedAsync(request.RoomId, userId, request.Name!, request.Size,
                                    request.Hash);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "File upload session {Id}: failed to publish the uploaded file", sessionId);
                            }
                        }
                        else
                        {
                            // A failed rename is reported to the user as SendOperationTimedOut,
                            // and the temp file stays in place.
                            await CancelFileTransferToTechnician(sessionId, userId,
                                ErrorCode.SendOperationTimedOut);

                        }
                    }
                    else
                    {
                        _logger.LogError("File upload session {Id}: incorrect hash", sessionId);
                        File.Delete(sessionFileName);
                        await CancelFileTransferToTechnician(sessionId, userId, ErrorCode.FileHashIsInvalid);
                    }
                }
                else
                {
                    _logger.LogError("File upload session {Id}: failed to check file hash", sessionId);
                    File.Delete(sessionFileName);
                    await CancelFileTransferToTechnician(sessionId, userId, ErrorCode.SendOperationTimedOut);
                }
            }
            else
            {
                _logger.LogError("File upload session {Id} failed: {ErrorCode}", sessionId, result);

                // Remove temp file
                File.Delete(GetSessionFileName(sessionId));

                if (notifyOnFailure)
                {
                    ErrorCode errorCode;
                    // Maps the session status to the error code sent to the user, e.g.
                    // FailMcTransferTimeout becomes SendOperationTimedOut; any unlisted status
                    // becomes InternalError.
                    switch (result)
                    {
                        case FileTransferStatus.FailMcRequestTimeout:
                            errorCode = ErrorCode.SendRequestOperationTimedOut;
                            break;
                        case FileTransferStatus.FailMcTransferTimeout:
                            errorCode = ErrorCode.SendOperationTimedOut;
                            break;
                        case FileTransferStatus.FailMcTransferFailed:
                            errorCode = ErrorCode.TransferSendFailed;
                            break;
                        case FileTransferStatus.CancelledDueToMcDeviceLeftSession:
                            errorCode = ErrorCode.McDeviceLeftSession;
                            break;
                        case FileTransferStatus.CancelledDueToRoomClosed:
                            errorCode = ErrorCode.RoomClosed;
                            break;
                        case FileTransferStatus.FailTechnicianLeftRoom:
                            errorCode = ErrorCode.OwnerLeftSession;
                            break;
                        default:
                            errorCode = ErrorCode.InternalError;
                            break;
                    }

                    await CancelFileTransferToTechnician(sessionId, userId, errorCode);
                }
            }

            // Cleanup runs on every path. Without a request, the room's upload index is left as it
            // is.
            _fileTransferSessions.TryRemove(sessionId, out _);
            if (request != null && _transferSessionsPerRoom.TryGetValue(request.RoomId, out var transfersInRoom))
            {
                transfersInRoom.TryRemove(sessionId, out _);
                if (transfersInRoom.IsEmpty)
                    _transferSessionsPerRoom.TryRemove(request.RoomId, out _);
            }
        }

        /// <summary>
        /// Sends the record's current counts to its owning user as FILE_PROGRESS with the given
        /// status.
        /// </summary>
        private async Task OnFileTransferBlockTransferredAsync(FileTransferData data, FileTransferStatus fileTransferStatus)
        {
            var progress = new FileTransferProgress
            {
                Id = data.SessionId,
                Status = fileTransferStatus,
                BlocksTransferred = data.BlocksTransferred,
                TotalBlocks = data.TotalBlocks
            };
            await _connectionManager.SendEventToPeerAsyncByUserId(
                "FILE_PROGRESS",
                default,
                data.UserId,
                progress);
        }

        /// <summary>
        /// Used only while a device session has no cached or stored record, and always reports
        /// InProgress.
        /// </summary>
        private async Task OnFileTransferBlockTransferredAsync(Guid sessionId, Guid mcUserId, int blocksTransferred, int totalBlocks)
        {
            var progress = new FileTransferProgress
            {
                Id = sessionId,
                Status = FileTransferStatus.InProgress,
                BlocksTransferred = blocksTransferred,
                TotalBlocks = totalBlocks
            };

            await _connectionManager.SendEventToPeerAsyncByUserId(
                "FILE_PROGRESS",
                default,
                mcUserId,
                progress);
        }

        /// <summary>
        /// E.g. "TransferSession." followed by the Guid's default string form.
        /// </summary>
        private String GetCacheKeyFromFileTransferSessionId(Guid sessionId) => TransferSessionCacheKey +
            sessionId;

        /// <summary>
        /// The configured folder may contain environment variables, which are expanded on every
        /// call, e.g. a %TEMP% segment becomes that variable's value.
        /// </summary>
        private string GetAttachmentStorageFolder()
        {
            var path = Environment.ExpandEnvironmentVariables(_directoryAccessor.GetAttachmentServiceConfig()
                .ChatStorageFolder);
            return path;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and does nothing when the
        /// folder already exists.
        /// </summary>
        private void EnsureAttachmentTempFolderExist()
        {
            var storageFolder = GetAttachmentStorageFolder();
            using var dirContext = _directoryAccessor.AccessStorageFolder();
            if (!File.Exists(storageFolder))
            {
                Directory.CreateDirectory(storageFolder);
            }
        }

        private Task OnFileDownloadSessionFinishedAsync(Guid sessionId,FileTransferStatus result)
        {
            if (result == FileTransferStatus.FinishedWithSuccess)
            {
                _logger.LogInformation("File download session {Id} finished with success", sessionId);
            }
            else
            {
                _logger.LogError("File download session {Id} failed: {ErrorCode}", sessionId, result);
            }

            _fileTransferSessions.TryRemove(sessionId, out _);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reports a session to the given user as a Failed FILE_PROGRESS event with the given error
        /// code. This is how every failure reaches the user once a start response has been sent.
        /// </summary>
        private async Task CancelFileTransferToTechnician(Guid sessionId, Guid userId, ErrorCode errorCode)
        {
            var progress = new FileTransferProgress
            {
                Id = sessionId,
                Status = FileTransferStatus.Failed,
                ErrorCode = errorCode
            };
            await _connectionManager.SendEventToPeerAsyncByUserId("FILE_PROGRESS",
                default,
                userId,
                progress);
        }

        #endregion

        /// <summary>
        /// Returns the file's SHA-256 as an uppercase hex string, or null when the file is empty or
        /// cannot be read, so an empty file never matches any hash.
        /// </summary>
        private string? GetFileHash(string fileName)
        {
            try
            {
                var info = new FileInfo(fileName);
                if (info.Length <= 0)
                {
                    return null;
                }

                using var sha256 = SHA256.Create();
                using var stream = File.OpenRead(fileName);
                var hash = sha256.ComputeHash(stream);
                return Convert.ToHexString(hash);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to calculate file hash");
                return null;
            }
        }

        /// <summary>
        /// Returns false when no hash could be computed. Otherwise it returns true and sets
        /// correctHash by a case-insensitive comparison, so a lowercase client hash matches the
        /// uppercase hex.
        /// </summary>
        private bool GetAndCheckFileHash(string filename, string expectedHash, out bool correctHash)
        {
            var hash = GetFileHash(filename);
            if (string.IsNullOrEmpty(hash))
            {
                correctHash = false;
                return false;
            }

            correctHash = string.Equals(expectedHash, hash, StringComparison.OrdinalIgnoreCase);
            return true;
        }

        /// <summary>
        /// Gets attachment configuration.
        /// </summary>
        private async Task<AttachmentsConfiguration> GetAttachmentsConfigurationAsync()
        {
            var configuration =
                await _configurationService.GetAttachmentsConfigurationAsync(CancellationToken.None);
            
            // A missing configuration becomes one with attachments disabled, so every upload
            // request is refused instead of failing on null.
            if (configuration is null)
            {
                configuration = new AttachmentsConfiguration()
                {
                    Enabled = false,
                };
            }

            return configuration;
        }
    }
}
