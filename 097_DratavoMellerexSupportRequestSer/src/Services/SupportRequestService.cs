/*
 * Runs the life cycle of support requests. A device submits a request into a queue, a technician
 * accepts it and a two-person chat room is created for it, and the request is later cancelled,
 * resolved, timed out or closed in bulk. Each state change is written through the data provider
 * first, turned into a client model by CreateSupportRequest, and then published through the
 * messaging service. Events coming in from other servers are pushed to local connections and raise
 * a dashboard-changed flag; a periodic caller reads that flag with DashboardChanged and then calls
 * SendDashboardUpdate. Two concurrent maps link an accept that is still in progress to its room id
 * and to a cancellation source. The same class also builds the dashboard fetch response and
 * streams a zipped CSV export.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Service.Contracts.Email;
using Dratavo.Mellerex.AccessControl;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Metrics;
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages.Builder;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.PubSub.Contract.Requests;
using Dratavo.Mellerex.Share.Services;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.RoomService.Common.Services;
using Dratavo.Mellerex.Share.Properties;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SupportRequestService.Implementation.Data;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.Chat.InterServerMessaging;

namespace Dratavo.Mellerex.SupportRequestService.Implementation.Services
{
    /// <summary>
    /// Holds no request state of its own apart from the dashboard flag and the two maps used while
    /// an accept is in progress. Everything else is read from or written to the data provider on
    /// each call, so several instances over the same provider see the same requests.
    /// </summary>
    public class SupportRequestService : ISupportRequestService
    {
        /// <summary>
        /// Passed to the room service as the creation timeout in CreateChatRoomAsync, so a room
        /// that cannot be created is given up on after 10 seconds.
        /// </summary>
        private const int RoomCreationTimeoutSeconds = 10;

        private readonly ILogger<SupportRequestService> _logger;
        private readonly ISupportRequestDataProvider _dataProvider;
        private readonly ISupportQueueService _supportQueueService;
        private readonly IMessagingService _messagingService;
        private readonly IParticipantService _participantService;
        private readonly ISupportRequestSubscriptionService _supportRequestSubscriptionService;
        private readonly ISupportRequestAutoAssignmentService _supportRequestAutoAssignmentService;
        private readonly IRoomService _roomService;
        private readonly IConnectionManager _connectionManager;
        private readonly Dratavo.HelpDesk.Service.Contracts.Email.IEmailServiceClient _emailServiceClient;
        private readonly IEncryptionManager _encryptionManager;
        private readonly Lazy<IParticipantPreferenceService> _participantPreferenceService;
        private readonly IExternalAccessControlService _chatAccessControlService;
        /// <summary>
        /// Set to 1 by SignalDashboardChanged and atomically read and reset to 0 by
        /// DashboardChanged. Repeated changes before the next read therefore add up to a single
        /// true.
        /// </summary>
        private int _dashboardChanged;
        /// <summary>
        /// Holds a room id only while HandleSupportRequestAccept is creating that room.
        /// HandleRoomClosure checks it so that a room failing at creation does not also resolve the
        /// request.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, int> _chatReqIdByRoomIdMap = new ConcurrentDictionary<Guid, int>();
        /// <summary>
        /// Maps a request id to the source whose token bounds the room-creation wait in
        /// HandleSupportRequestAccept. HandleSupportRequestEventXds cancels it when a Closed event
        /// arrives for that request.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> _autoAssignmentCancellationTokensMap = new ConcurrentDictionary<int, CancellationTokenSource>();

        public SupportRequestService(
            ILogger<SupportRequestService> logger,
            ISupportRequestDataProvider supportRequestDataProvider,
            ISupportQueueService supportQueueService,
            IMessagingService messagingService,
            IParticipantService participantService,
            ISupportRequestSubscriptionService supportRequestSubscriptionService,
            ISupportRequestAutoAssignmentService supportRequestAutoAssignmentService,
            IRoomService roomService,
            IConnectionManager connectionManager,
            Dratavo.HelpDesk.Service.Contracts.Email.IEmailServiceClient emailServiceClient,
            IEncryptionManager encryptionManager,
            Lazy<IParticipantPreferenceService> participantPreferenceService,
            IExternalAccessControlService chatAccessControlService)
        {
            // Every dependency is required except the e-mail client and the lazy preference
            // service. SendEmailNotification and CheckSupportRequestOlcUser handle those two being
            // null.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _dataProvider = supportRequestDataProvider ?? throw new ArgumentNullException(nameof(supportRequestDataProvider));
            _supportQueueService = supportQueueService ?? throw new ArgumentNullException(nameof(supportQueueService));
            _messagingService = messagingService ?? throw new ArgumentNullException(nameof(messagingService));
            _participantService = participantService ?? throw new ArgumentNullException(nameof(participantService));
            _supportRequestSubscriptionService = supportRequestSubscriptionService ?? throw new ArgumentNullException(nameof(supportRequestSubscriptionService));
            _supportRequestAutoAssignmentService = supportRequestAutoAssignmentService ?? throw new ArgumentNullException(nameof(supportRequestAutoAssignmentService));
            _roomService = roomService ?? throw new ArgumentNullException(nameof(roomService));
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _encryptionManager = encryptionManager ?? throw new ArgumentNullException(nameof(encryptionManager));
            _emailServiceClient = emailServiceClient;
            _participantPreferenceService = participantPreferenceService;
            _chatAccessControlService = chatAccessControlService ?? throw new ArgumentNullException(nameof(chatAccessControlService));
        }

        /// <summary>
        /// Returns a status code and the stored request. The code is 403 when the queue is missing,
        /// disabled or cannot carry this request type; otherwise it is the provider's error code,
        /// where 0 means a new request was created. Only on 0 is successfulResponse awaited, then
        /// the change is published and the e-mail is sent. The response callback runs before
        /// notification, so the device hears about its request first.
        /// </summary>
        public async Task<(int, SupportRequest)> HandleSupportRequestSubmit(
            CommonUserEntity device,
            SupportRequestType supportRequestType,
            int queueId,
            Func<SupportRequest, Task> successfulResponse)
        {
            ArgumentNullException.ThrowIfNull(device);
            ArgumentNullException.ThrowIfNull(successfulResponse);

            var deviceExternalId = device.ExternalId;

            // The queue is loaded once and reused below for the e-mail and for the
            // mobile-notification flag.
            var queue = await _supportQueueService.GetSupportQueue(queueId);
            if (queue == null || !queue.Enabled || !IsChannelSupported(supportRequestType, queue.SupportChannel))
            {
                _logger.LogError("Support request submit failed: queue {Id} does not exist or disabled or doesn't support request type {Type}", queueId, supportRequestType);
                return (403, null);
            }

            // The device OS id travels in a serialized extras blob, not as its own column in
            // SubmitAsync.
            var extras = new SupportRequestExtras
            {
                OsId = device.GetOsId()
            };

            // CreateSupportRequest returns null when data is null, so supportRequest is null
            // exactly when the provider returned no row. The branches below tell "no access" (no
            // row) apart from "already exists" (a row with a non-zero code).
            var (errorCode, data) = await _dataProvider.SubmitAsync(supportRequestType, queueId, deviceExternalId, extras.Serialize());
            var supportRequest = CreateSupportRequest(data);
            if (errorCode == 0)
            {
                _logger.LogDebug("New support request created: {Id}, {DeviceId}", supportRequest.Id, deviceExternalId);
                ChatMetrics.IncrementSupportRequests();
                await successfulResponse(supportRequest);
                // Publishing the change and sending the e-mail are independent, so they run in
                // parallel. An e-mail failure is logged inside SendEmailNotification and does not
                // fail the submit.
                await Task.WhenAll(
                    NotifyRequestChange(supportRequest, isDeviceTriggered: true),
                    SendEmailNotification(supportRequest, queue));
                // Auto assignment is requested only when the queue asks for mobile notifications
                // and the feature toggle is on. SendNotificationToAllLocalUsers checks the same
                // pair to skip web-dashboard pop-ups for new requests.
                if (queue.NotificationState.HasFlag(SupportQueueNotificationState.SendMobileNotification)
                    && FeatureToggles.IsEnabled("MellerexPresenceTech"))
                {
                    // The request is handed to a remote server without awaiting it. The submit
                    // returns at once, and a failure to reach any server only shows in the log.
                    _ = Task.Run(async () =>
                    {
                        var sent = await _messagingService.SendRequestToRemoteServerAsync(new SupportRequestAutoAssignRequest { SupportRequest = supportRequest }, SignalingServerType.Xds);
                        if (!sent)
                        {
                            _logger.LogError("Failed to send SR auto assign request to any XDS");
                        }
                    });
                }
            }
            else if (supportRequest == null)
            {
                _logger.LogError("Support request submit failed: device {DeviceId} doesn't have access to support queue {Queue}", deviceExternalId, queueId);
            }
            else
            {
                _logger.LogError("Support request submit failed: support request already exists: {Id}, {DeviceId}, {Status}", supportRequest.Id, deviceExternalId, supportRequest.Status);
            }

            // These fields are cleared on the object returned to the device caller. The published
            // copy went out above, before the clearing, with the fields still set.
            if (supportRequest != null)
            {
                supportRequest.TechId = null;
                supportRequest.AutoAssignmentTime = null;
                supportRequest.DevId = null;
                supportRequest.DevName = null;
                supportRequest.OsId = null;
            }

            return (errorCode, supportRequest);
        }

        /// <summary>
        /// Returns false only when the provider finds no request to cancel. Otherwise it publishes
        /// the change and removes the request's room, if it has one, in that order.
        /// </summary>
        public async Task<bool> HandleSupportRequestCancel(int requestId, bool isDeviceTriggered)
        {
            var data = await _dataProvider.CancelAsync(requestId);
            if (data == null)
            {
                _logger.LogError("Support request not found: {Id}", requestId);
                return false;
            }

            var supportRequest = CreateSupportRequest(data);
            _logger.LogDebug("Support request cancelled: {Id}", requestId);
            await NotifyRequestChange(supportRequest, isDeviceTriggered);
            await ProcessRoomClosure(supportRequest);

            return true;
        }

        /// <summary>
        /// The room id is generated before AssignAsync so the stored assignment already points at
        /// the room that is about to be created. The result is OK, RequestTimeout when room
        /// creation failed and the request was closed, or one of the HandleAcceptFailure codes.
        /// </summary>
        public async Task<(HttpStatusCode, SupportRequest)> HandleSupportRequestAccept(int requestId, Guid techId)
        {
            var roomId = Guid.NewGuid();
            // When success is false, data may be null (not found) or the current row, which
            // HandleAcceptFailure uses to pick Conflict, Gone or BadRequest.
            var (success, data) = await _dataProvider.AssignAsync(requestId, techId, roomId);
            if (!success)
            {
                return HandleAcceptFailure(requestId, techId, data);
            }

            var supportRequest = CreateSupportRequest(data);
            _logger.LogDebug("Support request {Id} accepted by {TechId}", requestId, supportRequest.TechId);
            await NotifyRequestChange(supportRequest, false);

            try
            {
                // Both entries are registered before the room is created and removed in the
                // finally block, so they exist only while this accept is running.
                _chatReqIdByRoomIdMap.TryAdd(roomId, requestId);
                var cancellationTokenSource = new CancellationTokenSource();
                _autoAssignmentCancellationTokensMap.TryAdd(requestId, cancellationTokenSource);

                var supportQueue = await _supportQueueService.GetSupportQueue(data.QueueId);
                Room room;
                try
                {
                    // WaitAsync ends the wait early when HandleSupportRequestEventXds cancels the
                    // token. The OperationCanceledException is caught below, so cancellation takes
                    // the same path as a failed creation.
                    room = await CreateChatRoomAsync(roomId, supportRequest.DevId, techId.ToString(), supportQueue.SupportChannel).WaitAsync(cancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    _logger.LogError("Failed to create room for support request {Id}: got exception: {Ex}", requestId, e.Message);
                    room = null;
                }

                // Room creation failed or was abandoned. The request is closed as unresolved so it
                // does not stay InProgress with no room.
                if (room == null)
                {
                    _logger.LogError("Failed to create room for support request {Id}", requestId);
                    if (await _dataProvider.CloseUnResolvedAsync(requestId))
                    {
                        // The in-memory model is set to match the close and its room is cleared
                        // before the change is published. The technician receives 408 together
                        // with the closed request.
                        supportRequest.Status = SupportRequestStatus.Closed;
                        supportRequest.RoomId = null;
                        await NotifyRequestChange(supportRequest, false);
                        return (HttpStatusCode.RequestTimeout, supportRequest);
                    }

                    _logger.LogError("Failed to close unresolved support request {Id} accepted by technician {TechId}", requestId, techId);
                    // CloseUnResolvedAsync returned false. Forcing the status to Closed makes
                    // HandleAcceptFailure answer Gone: its Conflict branch needs InProgress, and
                    // its Closed branch matches next.
                    data.Status = SupportRequestStatus.Closed;
                    return HandleAcceptFailure(requestId, techId, data);
                }

                return (HttpStatusCode.OK, supportRequest);
            }
            finally
            {
                // Runs on every exit path, including exceptions, so a finished accept never blocks
                // later closure events for its room.
                _chatReqIdByRoomIdMap.TryRemove(roomId, out _);
                _autoAssignmentCancellationTokensMap.TryRemove(requestId, out _);
            }
        }

        /// <summary>
        /// Mirrors HandleSupportRequestCancel but resolves the request: false when nothing is
        /// found, otherwise it publishes the change and then removes the room.
        /// </summary>
        public async Task<bool> HandleSupportRequestResolve(int requestId)
        {
            var data = await _dataProvider.ResolveAsync(requestId);
            if (data == null)
            {
                _logger.LogError("Support request not found: {Id}", requestId);
                return false;
            }

            var supportRequest = CreateSupportRequest(data);
            _logger.LogDebug("Support request resolved: {Id}", requestId);
            await NotifyRequestChange(supportRequest, false);
            await ProcessRoomClosure(supportRequest);

            return true;
        }

        /// <summary>
        /// Republishes the active request tied to the room so listeners pick up the new owner. A
        /// room with no active request is ignored.
        /// </summary>
        public async Task HandleRoomOwnerUpdated(Guid roomId)
        {
            var data = (await _dataProvider.GetActiveSupportRequestsByRoomIdsAsync(new[] { roomId }))?.FirstOrDefault();
            if (data == null)
            {
                return;
            }

            var supportRequest = CreateSupportRequest(data);
            await NotifyRequestChange(supportRequest);
        }

        /// <summary>
        /// Returns true when a request bound to the room was resolved and published, and false when
        /// the room is being created right now or no request matched.
        /// </summary>
        public async Task<bool> HandleRoomClosure(Guid roomId)
        {
            // Ignore instantly closed rooms (failure to create)
            // This is to avoid SR being incorrectly closed at the same time because of when CreateRoom fails as the SR close is async.
            if (_chatReqIdByRoomIdMap.ContainsKey(roomId))
            {
                return false;
            }

            var data = await _dataProvider.ResolveAndGetByRoomIdAsync(roomId);
            var success = data != null;
            _logger.LogDebug("Resolved support request by room id {RoomId} was successful: {Result}", roomId, success);
            if (success)
            {
                var supportRequest = CreateSupportRequest(data);
                await NotifyRequestChange(supportRequest);
            }

            return success;
        }

        /// <summary>
        /// Gathers the requests of every removed device and technician, closes each still-open one,
        /// then anonymizes the removed users in stored requests. A null list does nothing, and
        /// participants of other types add nothing.
        /// </summary>
        public async Task HandleParticipantsRemoved(IEnumerable<CommonUserEntity>? participants)
        {
            if (participants == null)
            {
                return;
            }

            var devIds = new List<string>();
            var techIds = new List<Guid>();
            // Keyed by request id, so a request linked to both a removed device and a removed
            // technician is cancelled or resolved only once.
            var supportRequestStatuses = new Dictionary<int, SupportRequestStatus>();
            foreach (var participant in participants)
            {
                IList<SupportRequestData> supportRequests = new List<SupportRequestData>();
                switch (participant.Type)
                {
                    case ParticipantType.Device:
                    {
                        var devId = participant.ExternalId;
                        supportRequests = await _dataProvider.GetByDeviceIdAsync(devId);
                        devIds.Add(devId);
                        break;
                    }

                    case ParticipantType.Technician:
                    {
                        // A technician whose external id is not a GUID is skipped. No requests are
                        // looked up for it and it is not anonymized.
                        if (Guid.TryParse(participant.ExternalId, out var techId))
                        {
                            supportRequests = await _dataProvider.GetByTechnicianIdAsync(techId);
                            techIds.Add(techId);
                        }

                        break;
                    }
                }

                foreach (var supportRequest in supportRequests)
                {
                    supportRequestStatuses[supportRequest.Id] = supportRequest.Status;
                }
            }

            // New requests are cancelled and InProgress ones resolved. Closed or other statuses
            // fall through the switch untouched. These calls publish changes and remove rooms one
            // request at a time.
            foreach (var status in supportRequestStatuses)
            {
                switch (status.Value)
                {
                    case SupportRequestStatus.New:
                        await HandleSupportRequestCancel(status.Key, false);
                        break;

                    case SupportRequestStatus.InProgress:
                        await HandleSupportRequestResolve(status.Key);
                        break;
                }
            }

            // Runs after all the closures, so the notifications above still carry the real
            // identities.
            await _dataProvider.AnonymizeUsersAsync(devIds, techIds);
        }

        /// <summary>
        /// A rename only flags the dashboard for the next periodic update; nothing is published.
        /// </summary>
        public void HandleParticipantsRenamed()
        {
            SignalDashboardChanged();
        }

        /// <summary>
        /// Returns models with the normal New-status stripping but keeps device and technician
        /// identity.
        /// </summary>
        public async Task<IEnumerable<SupportRequest>> GetSupportRequestsByDeviceId(string devId)
        {
            var supportRequests = await _dataProvider.GetByDeviceIdAsync(devId);
            return CreateSupportRequests(supportRequests);
        }

        /// <summary>
        /// Same lookup as GetSupportRequestsByDeviceId, but with the stripping flag set, so device
        /// and technician identity and the auto-assignment time are removed from every row.
        /// </summary>
        public async Task<IEnumerable<SupportRequest>> HandleSupportRequestGetByDeviceId(string devId)
        {
            var supportRequests = await _dataProvider.GetByDeviceIdAsync(devId);
            return CreateSupportRequests(supportRequests, true);
        }

        public async Task<IEnumerable<SupportRequest>> HandleSupportRequestGetByTechnicianId(Guid techId)
        {
            var supportRequests = await _dataProvider.GetByTechnicianIdAsync(techId);
            return CreateSupportRequests(supportRequests);
        }

        /// <summary>
        /// Builds one dashboard page for the caller. It holds the filtered rows, the total for the
        /// selected status (or for all statuses), per-status counts and, on request, chart data. It
        /// also stores the grid state on config, so the next SendDashboardUpdate compares against
        /// this page.
        /// </summary>
        public async Task<SupportRequestFetchResponse> HandleSupportRequestDashFetch(string externalId, SupportRequestGetConfig config)
        {
            ArgumentNullException.ThrowIfNull(config);

            var allowedQueues = await _chatAccessControlService.GetAllowedSupportQueues(externalId);
            // When a QueueId is given but is not in the allowed list, queues ends up empty. The
            // caller is never widened beyond its allowed queues.
            var queues = config.QueueId == null
                ? allowedQueues
                : allowedQueues.Where(id => id == config.QueueId!.Value).ToList();

            var data = await _dataProvider.GetFilteredAsync(queues, config.Take, config.Skip, config.Status, config.Filter, config.SortBy, config.SortDesc);
            var model = CreateSupportRequests(data);
            var realStats = await _dataProvider.GetStatByStatusAsync(queues, config.Filter);
            // The stats array is indexed by the status value. For example, with counts [3,5,2], a
            // status whose value is 1 gives a list size of 5, and no status gives 10.
            var requestsSize = config.Status != null ? realStats[(int)config.Status] : realStats.Sum();
            var res = new SupportRequestFetchResponse()
            {
                Requests = model,
                ListSize = requestsSize,
                StatsByStatus = CreateStatByStatusResponse(realStats)
            };

            UpdateCurrentGridState(config, data);
            if (config.IncludeCharts)
            {
                // Decided from all allowed queues, not the QueueId-filtered set. A caller with
                // several queues gets the by-queue chart over all of them even when one queue is
                // selected.
                bool multipleQueues = allowedQueues.Count > 1;
                var (pickupTime, resolutionTime) = await _dataProvider.GetAverageTimeAsync(queues, config.Filter);
                res.AvgReqPickupTime = pickupTime;
                res.AvgReqResolutionTime = resolutionTime;

                res.ChartDataByType = CreateStatByStatusResponse(await _dataProvider.GetStatByTypeAsync(queues, config.Filter));
                if (multipleQueues)
                {
                    res.ChartDataByQueue = await _dataProvider.GetStatByQueueAsync(allowedQueues, config.Filter);
                }
                else
                {
                    res.ChartDataByStatus = CreateStatByStatusResponse(await _dataProvider.GetStatByStatusAsync(queues, config.Filter));
                }
            }

            return res;
        }

        /// <summary>
        /// Used for change events from the Xds side. A Closed event for a request whose room is
        /// still being created aborts that accept's wait; the event is then pushed to local users
        /// and the dashboard is flagged.
        /// </summary>
        public async Task HandleSupportRequestEventXds(SupportRequest supportRequest)
        {
            if (supportRequest.Status == SupportRequestStatus.Closed
                && _autoAssignmentCancellationTokensMap.TryGetValue(supportRequest.Id, out var cancellationTokenSource))
            {
                cancellationTokenSource.Cancel();
            }

            await NotifyLocalRequestChange(supportRequest);
        }

        /// <summary>
        /// Used for change events from the Landanix side. The request is forwarded only to the
        /// first open connection of its device. An unknown device or one with no connection is
        /// skipped without logging.
        /// </summary>
        public async Task HandleSupportRequestEventLandanix(SupportRequest supportRequest)
        {
            ArgumentNullException.ThrowIfNull(supportRequest);

            // DevId is dereferenced without a check, so this path expects events that always carry
            // the device's external id.
            var devExternalId = supportRequest.DevId!;
            var deviceId = await _participantService.GetParticipantIdByExternalId(devExternalId);
            if (deviceId == null)
            {
                return;
            }

            var deviceConnection = _connectionManager.GetByUserId(deviceId.Value)?.FirstOrDefault();
            if (deviceConnection == null)
            {
                return;
            }

            // Clean for TP. The technician will receive the meaningful info in HandleSupportRequestEventXds (2 servers have different contracts)
            supportRequest.DevId = null;
            supportRequest.DevName = null;
            supportRequest.TechId = null;
            supportRequest.TechName = null;
            supportRequest.AssignmentTime = null;
            supportRequest.EndTime = null;

            var messageBody = new SupportRequestChangedEvent { Request = supportRequest };
            // Sent as an SR_CHANGE event, the same event name that SendNotificationToAllLocalUsers
            // uses for dashboard users.
            var dashEvent = UnifiedMessageBuilder.Instance
                .SetupHeader()
                .SetupEventPayload("SR_CHANGE")
                .SetupContent(messageBody)
                .Build();

            await deviceConnection.Send(dashEvent);
        }

        /// <summary>
        /// Cancels up to numMax timed-out requests and returns how many were cancelled. A failed
        /// lookup is logged and counts as zero. Requests whose cancel returns false are not
        /// counted.
        /// </summary>
        public async Task<int> CloseTimedOutRequests(int? numMax, CancellationToken cancellationToken)
        {
            IList<int> listTimedOutIds;
            try
            {
                listTimedOutIds = await _dataProvider.GetTimedOutAsync(numMax, cancellationToken);
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to get support requests by timeout: got exception: {Ex}", e);
                listTimedOutIds = null;
            }

            if (listTimedOutIds == null || listTimedOutIds.Count <= 0)
            {
                return 0;
            }

            var count = 0;
            foreach (var id in listTimedOutIds)
            {
                // Checked before each request, so cancellation stops the loop between requests;
                // the requests already cancelled stay cancelled.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                if (await HandleSupportRequestCancel(id, isDeviceTriggered: false))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Writes a zip archive with one CSV entry straight to responseStream. Rows come from the
        /// provider callback one at a time and are not collected in memory. An unknown SortBy
        /// throws ArgumentException before anything is written.
        /// </summary>
        public async Task StreamSupportRequestsCsv(Guid techId, SupportRequestCsvGetConfig config, string csvFileName, Stream responseStream)
        {
            ArgumentNullException.ThrowIfNull(config);
            ArgumentNullException.ThrowIfNull(responseStream);
            if (!TryParseSorting(config.SortBy, out var sortBy, out var desc))
            {
                throw new ArgumentException("Unexpected 'SortBy' value: " + config.SortBy, nameof(config));
            }

            var allowedQueues = await _chatAccessControlService.GetAllowedSupportQueues(techId.ToString());
            var queues = config.QueueId == null
                ? allowedQueues
                : allowedQueues.Where(id => id == config.QueueId!.Value).ToList();

            // leaveOpen keeps the response stream usable after the archive is disposed. The usings
            // are disposed in reverse order: the writer flushes, then the entry closes, then the
            // archive writes its directory.
            using var zipArchive = new ZipArchive(responseStream, ZipArchiveMode.Create, leaveOpen: true);

            var entry = zipArchive.CreateEntry(csvFileName, CompressionLevel.SmallestSize);
            using var zipStream = entry.Open();

            // Use UTF-8 with BOM so Excel (and similar) auto-detect the encoding.
            using var zipWriter = new StreamWriter(zipStream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));

            // The header uses the translated names in the same order as config.ColumnNames, and
            // WriteCsvRecord writes the cells in that order too.
            zipWriter.WriteLine(string.Join(',', config.ColumnNames.Select(c => c.TranslatedColumn)));

            // Captured once so every row's Duration column is measured from the same moment.
            var timeNow = DateTime.UtcNow;

            await _dataProvider.GetFilteredAsync(
                async (data) => await WriteCsvRecord(zipWriter, config.ColumnNames, data, timeNow),
                queues: queues,
                status: config.Status,
                filer: config.Filter,
                sortBy: sortBy,
                desc: desc);
        }

        /// <summary>
        /// Closes every New request, in one queue or in all of them when queueId is null. It
        /// publishes each closed request and cancels its auto-assignment timeout, all in parallel.
        /// </summary>
        public async Task CloseAllNewRequests(int? queueId)
        {
            var closedRequestsData = await _dataProvider.CloseAllNewAsync(queueId);

            if (closedRequestsData == null || closedRequestsData.Count == 0)
            {
                if (queueId != null)
                {
                    // When nothing was closed in a specific queue, a placeholder Closed request
                    // with Id 0 is still published. Id 0 is the value
                    // SendNotificationToAllLocalUsers skips, so where such an event reaches
                    // NotifyLocalRequestChange it only flags the dashboard.
                    var dummySr = new SupportRequest
                    {
                        Id = 0,
                        QueueId = (int)queueId,
                        Status = SupportRequestStatus.Closed
                    };
                    await NotifyRequestChange(dummySr);
                }

                return;
            }

            var tasks = new List<Task>();
            foreach (var data in closedRequestsData)
            {
                var supportRequest = CreateSupportRequest(data);
                // The timeout cancellation is synchronous, so it is moved to the thread pool to
                // run alongside the publish tasks.
                tasks.Add(Task.Run(() => _supportRequestAutoAssignmentService.CancelAutoAssignmentTimeout(supportRequest)));
                tasks.Add(NotifyRequestChange(supportRequest, false));
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Atomically reads and resets the flag. Of two callers racing after one change, only one
        /// gets true.
        /// </summary>
        public bool DashboardChanged()
        {
            return Interlocked.Exchange(ref _dashboardChanged, 0) != 0;
        }

        /// <summary>
        /// Sends one SR_DASH_CHANGE event to each subscriber that has a stored config. The data
        /// queries for subscribers run one after another; only the sends run in parallel.
        /// </summary>
        public async Task SendDashboardUpdate(CancellationToken cancellationToken)
        {
            var tasks = new List<Task>();
            foreach (var connection in _supportRequestSubscriptionService.GetSubscribers())
            {
                var config = _supportRequestSubscriptionService.GetSubscription(connection);
                if (config == null)
                {
                    continue;
                }

                // A subscriber without DynamicGridUpdate receives this event with no content,
                // which works only as a signal that something changed.
                var messageBody = new SupportRequestDashChangedEvent();
                if (config.DynamicGridUpdate)
                {
                    var allowedQueues = await _chatAccessControlService.GetAllowedSupportQueues(connection.User?.ExternalId);
                    var queues = config.QueueId == null
                        ? allowedQueues
                        : allowedQueues.Where(id => id == config.QueueId!.Value).ToList();
                    var statByStatusArray = await _dataProvider.GetStatByStatusAsync(queues, config.Filter);
                    var total = statByStatusArray.Sum();
                    var statsByStatus = CreateStatByStatusResponse(statByStatusArray);

                    // Generate SR data.
                    var data = await _dataProvider.GetFilteredAsync(queues, config.Take, config.Skip, config.Status, config.Filter, config.SortBy, config.SortDesc);
                    var hasChanged = UpdateCurrentGridState(config, data);

                    // Requests is null when the subscriber's rows and hashes match the last push,
                    // so unchanged grids are not sent again. Counts and stats are always included.
                    messageBody.Requests = hasChanged ? CreateSupportRequests(data) : null;
                    messageBody.ListSize = config.Status != null ? statByStatusArray[(int)config.Status] : total;
                    messageBody.StatsByStatus = statsByStatus;

                    if (config.IncludeCharts)
                    {
                        bool multipleQueues = allowedQueues.Count > 1;
                        var statByType = await _dataProvider.GetStatByTypeAsync(queues, config.Filter);
                        var chartDataByType = CreateStatByStatusResponse(statByType);
                        var (pickupTime, resolutionTime) = await _dataProvider.GetAverageTimeAsync(queues, config.Filter);
                        messageBody.ChartDataByType = chartDataByType;
                        messageBody.AvgReqPickupTime = pickupTime;
                        messageBody.AvgReqResolutionTime = resolutionTime;
                        if (multipleQueues)
                        {
                            messageBody.ChartDataByQueue = await _dataProvider.GetStatByQueueAsync(allowedQueues, config.Filter);
                        }
                        else
                        {
                            // Queries the same per-status counts as statByStatusArray above, a
                            // second time.
                            var statByStatus = await _dataProvider.GetStatByStatusAsync(queues, config.Filter);
                            messageBody.ChartDataByStatus = CreateStatByStatusResponse(statByStatus);
                        }
                    }
                }

                var dashEvent = UnifiedMessageBuilder.Instance
                    .SetupHeader()
                    .SetupEventPayload("SR_DASH_CHANGE")
                    .SetupContent(messageBody)
                    .Build();

                tasks.Add(connection.Send(dashEvent));
            }

            await Task.WhenAll(tasks);
        }

        public async Task<IEnumerable<SupportRequest>> GetActiveSupportRequestByRooms(IEnumerable<Guid> roomIds)
        {
            var data = await _dataProvider.GetActiveSupportRequestsByRoomIdsAsync(roomIds);
            return CreateSupportRequests(data);
        }

        /// <summary>
        /// Parses "+Name", "-Name" or "Name" into a sort column and direction. For example,
        /// "-CreationTime" gives CreationTime descending, "+PubId" gives PubId ascending, and null
        /// or empty gives true with no column. Matching is case-sensitive, so "creationtime" fails,
        /// and a lone "+" fails because the empty rest does not parse.
        /// </summary>
        public bool TryParseSorting(string? str, out SupportRequestSortingNames? sortBy, out bool desc)
        {
            sortBy = null;
            desc = false;
            if (string.IsNullOrEmpty(str))
            {
                return true;
            }

            if (str[0] == '+')
            {
                str = str[1..];
            }
            else if (str[0] == '-')
            {
                desc = true;
                str = str[1..];
            }

            if (Enum.TryParse<SupportRequestSortingNames>(str, ignoreCase: false, out var enumValue))
            {
                sortBy = enumValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends only when the queue has both an e-mail config id and a non-empty recipient list.
        /// Recipients are split on ';' with empty entries kept.
        /// </summary>
        private async Task SendEmailNotification(SupportRequest supportRequest, SupportQueue supportQueue)
        {
            if (supportQueue.NotificationEmailConfigId != null && !string.IsNullOrEmpty(supportQueue.NotificationEmailList))
            {
                if (_emailServiceClient == null)
                {
                    _logger.LogError("Can't send e-mail notification: no e-mail service provided");
                }
                else
                {
                    var emailModel = new NotificationEmailModel
                    {
                        Recipients = supportQueue.NotificationEmailList.Split(';'),
                        NotificationName = "supportRequestNotification",
                        TemplateObjects = new Dictionary<string, object>
                        {
                            { "Subject", Resources.SupportRequest_EmailNotification_Subject },
                            { "Body", Resources.SupportRequest_EmailNotification_Body },
                            { "SrId", supportRequest.PubId },
                            { "Queue", supportQueue.DisplayName },
                            { "Device", supportRequest.DevName },
                            { "Type", GetSupportRequestType(supportRequest.Type) },
                        }
                    };
                    try
                    {
                        // A fresh token is generated and applied to the shared client connection
                        // before each send. The apply and the send are inside the try, so token
                        // failures are logged too.
                        const string systemAdmin = "SystemAdmin";
                        var adminToken = _encryptionManager.GenerateXdsToken(systemAdmin, "true", 100);
                        _emailServiceClient.Connection.ApplyToken(adminToken);
                        await _emailServiceClient.SendNotification(emailModel, (int)supportQueue.NotificationEmailConfigId);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Failed to send e-mail notification: got exception");
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the change to matching local connections and then flags the dashboard. The flag
        /// is set even when the push is skipped.
        /// </summary>
        private async Task NotifyLocalRequestChange(SupportRequest supportRequest)
        {
            await SendNotificationToAllLocalUsers(supportRequest);
            SignalDashboardChanged();
        }

        /// <summary>
        /// Decides whether local dashboard users get an SR_CHANGE event. Requests with Id 0 or an
        /// unknown queue are dropped. A New request is pushed only when the queue enables
        /// web-dashboard notifications and is not on the mobile auto-assign path. Non-New changes
        /// are always pushed.
        /// </summary>
        private async Task SendNotificationToAllLocalUsers(SupportRequest supportRequest)
        {
            if (supportRequest.Id == 0)
            {
                return;
            }

            var queue = await _supportQueueService.GetSupportQueue(supportRequest.QueueId);
            if (queue == null)
            {
                _logger.LogError("SendNotificationToAllLocalUsers(): failed to get queue with ID {QueueId}", supportRequest.QueueId);
                return;
            }

            var isRequestOpened = supportRequest.Status == SupportRequestStatus.New;
            if (isRequestOpened)
            {
                if (!queue.NotificationState.HasFlag(SupportQueueNotificationState.WebDashboard))
                {
                    return;
                }

                if (queue.NotificationState.HasFlag(SupportQueueNotificationState.SendMobileNotification)
                    && FeatureToggles.IsEnabled("MellerexPresenceTech"))
                {
                    return;
                }
            }

            var messageBody = new SupportRequestChangedEvent
            {
                Request = supportRequest,
                Notification = isRequestOpened ? queue.NotificationState : null
            };
            await _connectionManager.SendEventToFilteredLocalPeersAsync(
                "SR_CHANGE",
                connection => CheckSupportRequestOlcUser(connection, messageBody),
                messageBody);
        }

        /// <summary>
        /// Per-connection filter for SendNotificationToAllLocalUsers. The queue must be allowed for
        /// the user. The assigned technician, a user whose external id is not a GUID, or a missing
        /// preference service passes without further checks. Anyone else also needs SupportRequest
        /// access and must not have muted notifications. Any exception rejects only this
        /// connection.
        /// </summary>
        private async Task<bool> CheckSupportRequestOlcUser(ISignalingConnection connection, SupportRequestChangedEvent message)
        {
            try
            {
                var sr = message.Request!;
                var hasAccess = await _chatAccessControlService.IsSupportQueueAllowed(connection.User, sr.QueueId);
                if (!hasAccess)
                {
                    return false;
                }

                // Check if technician has disabled WD notifications from preferences
                if (_participantPreferenceService.Value == null ||
                    !Guid.TryParse(connection?.User?.ExternalId, out var techId) ||
                    sr.TechId == techId)
                {
                    return true;
                }

                var accessResult = await connection!.CheckAccess(nameof(SupportRequest));
                if (!accessResult.HasAccess)
                {
                    return false;
                }

                var techPreferences = await _participantPreferenceService.Value.GetCachedUserPreferences(techId);

                // A missing preference record counts as not muted, so the connection receives the
                // event.
                return techPreferences?.MuteSupportRequestNotifications != true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while filtering connection");
                return false;
            }
        }

        /// <summary>
        /// Removes the request's room, if it has one. Cancel and resolve call it after publishing
        /// the change.
        /// </summary>
        private async Task ProcessRoomClosure(SupportRequest supportRequest)
        {
            if (supportRequest?.RoomId == null)
            {
                return;
            }

            await _roomService.RemoveAsync(supportRequest.RoomId.Value, true, null);
        }

        /// <summary>
        /// A device-triggered change is published to all remote servers; any other change goes out
        /// through the single-target publish.
        /// </summary>
        private async Task NotifyRequestChange(SupportRequest supportRequest, bool isDeviceTriggered = false)
        {
            var messageBody = new Dratavo.Mellerex.Share.PubSub.Contract.Events.SupportRequestChangedEvent { SupportRequest = supportRequest };
            if (isDeviceTriggered)
            {
                await _messagingService.PublishToRemoteServersAsync(messageBody); // to all LANDANIX
            }
            else
            {
                await _messagingService.PublishAsync(messageBody); // to one LANDANIX
            }
        }

        /// <summary>
        /// A plain write; DashboardChanged reads and clears it with Interlocked.Exchange.
        /// </summary>
        private void SignalDashboardChanged()
        {
            _dashboardChanged = 1;
        }

        /// <summary>
        /// Converts a stored row to the client model. With isDashboardRequest set, device and
        /// technician identity and the auto-assignment time are removed. Otherwise only New
        /// requests lose technician data, since no technician has accepted them yet. A null row
        /// gives null.
        /// </summary>
        private SupportRequest CreateSupportRequest(SupportRequestData data, bool isDashboardRequest = false)
        {
            if (data == null) return null;

            var model = data.ToModel();
            if (isDashboardRequest)
            {
                model.DevId = null;
                model.DevName = null;
                model.TechId = null;
                model.TechName = null;
                model.AutoAssignmentTime = null;
            }
            else
            {
                if (model.Status == SupportRequestStatus.New)
                {
                    model.TechId = null;
                    model.TechName = null;
                    model.AutoAssignmentTime = null;
                }
            }

            return model;
        }

        /// <summary>
        /// Keeps the order of the input rows. A null row becomes a null entry in the list.
        /// </summary>
        private List<SupportRequest> CreateSupportRequests(IEnumerable<SupportRequestData> data, bool isDashboardRequest = false)
        {
            var requests = new List<SupportRequest>();
            foreach (var row in data)
            {
                requests.Add(CreateSupportRequest(row, isDashboardRequest));
            }

            return requests;
        }

        /// <summary>
        /// Resolves both participants by external id and creates a room owned by the technician
        /// with exactly those two members. It returns null when either participant is unknown or
        /// creation throws, so HandleSupportRequestAccept handles every failure the same way.
        /// </summary>
        private async Task<Room> CreateChatRoomAsync(Guid roomId, string? devExternalId, string? techExternalId, SupportChannel supportChannel)
        {
            var deviceParticipant = await _participantService.GetByExternalId(devExternalId);
            if (deviceParticipant == null)
            {
                _logger.LogError("Failed to get device participant ID by external ID {Id}", devExternalId);
                return null;
            }

            var technicianId = await _participantService.GetParticipantIdByExternalId(techExternalId);
            if (technicianId == null)
            {
                _logger.LogError("Failed to get technician participant ID by external ID {Id}", techExternalId);
                return null;
            }

            var newRoom = new Room
            {
                Id = roomId,
                OwnerId = technicianId,
                // In order to make room service match it to queue and delete on timeout if needed.
                RoomType = RoomType.SupportRequest,
                Participants = new List<RoomParticipant>(2)
                {
                    new RoomParticipant {UserId = technicianId.Value},
                    new RoomParticipant {UserId = deviceParticipant.Id}
                },
                SupportChannel = supportChannel
            };

            try
            {
                return await _roomService.CreateAsync(newRoom, TimeSpan.FromSeconds(RoomCreationTimeoutSeconds));
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to create a room: {ExMessage}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Turns a failed AssignAsync into a status code. No row gives 404. InProgress with a
        /// different technician gives 409. Closed gives 410. Anything else, including InProgress
        /// for the same technician, gives 400.
        /// </summary>
        private (HttpStatusCode, SupportRequest) HandleAcceptFailure(int requestId, Guid techId, SupportRequestData data)
        {
            if (data == null)
            {
                _logger.LogError("Support request not found: {Id}", requestId);
                return (HttpStatusCode.NotFound, null);
            }

            var supportRequest = CreateSupportRequest(data);
            if (supportRequest.Status == SupportRequestStatus.InProgress && supportRequest.TechId != techId)
            {
                _logger.LogError("Accept Support request {Id} by user {Requester} failed as it is assigned to a different technician {TechId}", requestId, techId, supportRequest.TechId);
                return (HttpStatusCode.Conflict, supportRequest);
            }

            if (supportRequest.Status == SupportRequestStatus.Closed)
            {
                _logger.LogError("User {TechId} attempted to accept a support request {Id} that has already been closed", techId, requestId);
                return (HttpStatusCode.Gone, supportRequest);
            }

            return (HttpStatusCode.BadRequest, supportRequest);
        }

        /// <summary>
        /// Writes one CSV line whose cells follow the column order. Free-text fields are quoted;
        /// type and status are localized labels written unquoted. A column id not listed here
        /// throws NotSupportedException, which ends the export partway through.
        /// </summary>
        private async Task WriteCsvRecord(StreamWriter writer, IList<SupportRequestTranslatedColumn> columns, SupportRequestData data, DateTime timeNow)
        {
            var model = CreateSupportRequest(data, false);
            await writer.WriteLineAsync(string.Join(',', columns.Select(c => c.ColumnId switch
            {
                SupportRequestSortingNames.PubId => QuoteCsvValue(model.PubId),
                SupportRequestSortingNames.Type => GetSupportRequestType(model.Type),
                SupportRequestSortingNames.Status => GetSupportRequestStatus(model.Status),
                SupportRequestSortingNames.QueueName => QuoteCsvValue(model.QueueName),
                SupportRequestSortingNames.CreationTime => data.CreationTime.ToString(),
                SupportRequestSortingNames.Duration => data.Status == SupportRequestStatus.Closed ? string.Empty : HumanReadableTime(timeNow - data.CreationTime),
                SupportRequestSortingNames.ResTimeMs => model.ResTimeMs.HasValue ? HumanReadableTime(model.ResTimeMs.Value) : string.Empty,
                SupportRequestSortingNames.EndTime => data.EndTime.ToString(),
                SupportRequestSortingNames.DevName => QuoteCsvValue(model.DevName),
                SupportRequestSortingNames.TechName => QuoteCsvValue(model.TechName),
                _ => throw new NotSupportedException($"Unsupported column: {c.ColumnId}")
            })));
        }

        /// <summary>
        /// Doubles inner quotes and wraps the value in quotes. For example, say "hi" becomes "say
        /// ""hi""", and null becomes two quote characters, because concatenating null adds nothing.
        /// </summary>
        private static string QuoteCsvValue(string? value)
        {
            return "\"" + value?.Replace("\"", "\"\"") + "\"";
        }

        private static string HumanReadableTime(TimeSpan time)
        {
            return HumanReadableTime((long)time.TotalMilliseconds);
        }

        /// <summary>
        /// Truncates to whole minutes. For example, 59,999 ms gives the less-than-a-minute text,
        /// 150,000 ms gives 2 minutes, 3,900,000 ms (65 minutes) gives 1 hour 5 minutes, and
        /// 7,200,000 ms gives 2 hours 0 minutes.
        /// </summary>
        private static string HumanReadableTime(long milliseconds)
        {
            long totalMinutes = milliseconds / (1000 * 60);
            if (totalMinutes == 0)
            {
                return string.Format(Resources.Time_Less_Than_One_Minute_Short);
            }

            long hours = totalMinutes / 60;
            long minutes = totalMinutes % 60;
            if (hours != 0)
            {
                return HumanReadableHoursMinutes(hours, minutes);
            }

            return HumanReadableMinutes(totalMinutes);
        }

        private static string HumanReadableMinutes(long minutes)
        {
            return string.Format(Resources.Time_Minute_Short, minutes);
        }

        private static string HumanReadableHoursMinutes(long hours, long minutes)
        {
            return string.Format(Resources.Time_Hour_Minute_Short, hours, minutes);
        }

        /// <summary>
        /// Unknown request types give an empty string rather than throwing, which keeps e-mails and
        /// CSV rows usable.
        /// </summary>
        private static string GetSupportRequestType(SupportRequestType type)
        {
            return type switch
            {
                SupportRequestType.Text => Resources.SupportRequest_Type_Text,
                SupportRequestType.Audio => Resources.SupportRequest_Type_AudioCall,
                SupportRequestType.Video => Resources.SupportRequest_Type_VideoCall,
                _ => string.Empty,
            };
        }

        private static string GetSupportRequestStatus(SupportRequestStatus status)
        {
            return status switch
            {
                SupportRequestStatus.New => Resources.SupportRequest_Status_New,
                SupportRequestStatus.InProgress => Resources.SupportRequest_Status_InProgress,
                SupportRequestStatus.Closed => Resources.SupportRequest_Status_Closed,
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Turns the counts array into a sparse map keyed by array index, with zero counts left
        /// out. For example, [0,4,0,1] becomes {1:4, 3:1}, and an all-zero array gives an empty
        /// map.
        /// </summary>
        private static Dictionary<int, int> CreateStatByStatusResponse(int[] statByStatusArray)
        {
            var res = new Dictionary<int, int>();
            for (int i = 0; i < statByStatusArray.Length; i++)
            {
                if (statByStatusArray[i] != 0)
                {
                    res[i] = statByStatusArray[i];
                }
            }

            return res;
        }

        /// <remarks>
        /// <para>Avoids sending dashboard updates if nothing has changed: remembers the IDs and
        /// hashes that were in the grid the last time, and returns false if the content is the same.</para>
        /// </remarks>
        private static bool UpdateCurrentGridState(SupportRequestGetConfig config, IList<SupportRequestData> data)
        {
            var newState = data.Select(sr => (sr.Id, sr.GetHash())).ToArray();

            // A null stored state counts as changed, so the first call for a config always returns
            // true. The comparison depends on order, so the same rows in another order also count
            // as a change.
            var hasChanged = config.CurrentGridState == null || !config.CurrentGridState.SequenceEqual(newState);
            config.CurrentGridState = newState;
            return hasChanged;
        }

        /// <summary>
        /// Casts both enums to integers and accepts a request type when its value plus one does not
        /// exceed the queue's channel value. For example, a request value of 1 is accepted by a
        /// queue channel of 2 (1 + 1 &lt;= 2) but rejected by a channel of 1.
        /// </summary>
        private static bool IsChannelSupported(SupportRequestType srChannel, SupportChannel queueChannel)
        {
            // Message => Channel
            // Text = 0
            // Audio = 1
            // Video = 2
            // or back:
            // Channel - 1 >= Message
            return (int)srChannel + 1 <= (int)queueChannel;
        }
    }
}
