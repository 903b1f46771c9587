/*
 * Runs the support request lifecycle: a device submits a request, a technician accepts it, and the
 * request is cancelled, resolved or closed. Each step updates the record through the data
 * provider, then publishes a change event to other servers, notifies filtered local connections
 * and marks the dashboard as changed. Accepting and room closure share two concurrent dictionaries
 * for the window in which a room is being created. The room id maps to the request id so a
 * concurrent room closure is ignored, and the request id maps to a cancellation source that a
 * remote Closed event can trigger. Change handlers set a dashboard flag that DashboardChanged
 * reads and clears, after which SendDashboardUpdate pushes grid, count and chart data to each
 * subscriber. CSV export streams a zipped file one row at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Metrics;
using Dratavo.DorriRo.LiveSupport.Share.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages.Builder;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.LiveSupport.Share.Properties;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using PubSubSupportRequestChangedEvent = Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events.SupportRequestChangedEvent;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Services
{
    /// <summary>
    /// Keeps per-instance state in the two dictionaries and the dashboard flag, so an in-flight
    /// accept is visible only to calls made on the same instance.
    /// </summary>
    public class SupportRequestService : ISupportRequestService
    {
        private const int NumberOfSupportRequestsToFetch = 10;

        private readonly ILogger<SupportRequestService> _logger;
        private readonly ISupportRequestDataProvider _supportRequestDataProvider;
        private readonly ISupportQueueService _supportQueueService;
        private readonly IMessagingService _messagingService;
        private readonly ParticipantService.Abstractions.Interfaces.IParticipantService _participantService;
        private readonly ISupportRequestSubscriptionService _supportRequestSubscriptionService;
        private readonly ISupportRequestAutoAssignmentService _supportRequestAutoAssignmentService;
        private readonly IRoomService _roomService;
        private readonly IConnectionManager _connectionManager;
        private readonly IEmailServiceClient _emailServiceClient;
        private readonly IEncryptionManager _encryptionManager;
        /// <summary>
        /// Resolved on first access to Value inside the notification filter, and its Value may be
        /// null, in which case muting preferences are not consulted.
        /// </summary>
        private readonly Lazy<ParticipantService.Abstractions.Interfaces.IParticipantPreferenceService> _participantPreferenceService;
        private readonly IExternalAccessControlService _chatAccessControlService;

        /// <summary>
        /// Holds a room id only while HandleSupportRequestAccept is creating that room;
        /// HandleRoomClosure checks it to skip resolving a request whose room is still being set
        /// up.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, int> _roomIdToSupportRequestId = new();
        /// <summary>
        /// Holds a cancellation source per request id during room creation;
        /// HandleSupportRequestEventXds cancels it when a Closed event arrives for that request.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> _roomCreationCancellations = new();
        /// <summary>
        /// Uses 0 or 1 rather than a bool so that DashboardChanged can read and reset it in one
        /// Interlocked.Exchange.
        /// </summary>
        private int _dashboardChanged;

        public SupportRequestService(ILogger<SupportRequestService> logger,
            ISupportRequestDataProvider supportRequestDataProvider,
            ISupportQueueService supportQueueService,
            IMessagingService messagingService,
            ParticipantService.Abstractions.Interfaces.IParticipantService participantService,
            ISupportRequestSubscriptionService supportRequestSubscriptionService,
            ISupportRequestAutoAssignmentService supportRequestAutoAssignmentService,
            IRoomService roomService,
            IConnectionManager connectionManager,
            IEmailServiceClient emailServiceClient,
            IEncryptionManager encryptionManager,
            Lazy<ParticipantService.Abstractions.Interfaces.IParticipantPreferenceService> participantPreferenceService,
            IExternalAccessControlService chatAccessControlService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _supportRequestDataProvider = supportRequestDataProvider ?? throw new ArgumentNullException(nameof(supportRequestDataProvider));
            _supportQueueService = supportQueueService ?? throw new ArgumentNullException(nameof(supportQueueService));
            _messagingService = messagingService ?? throw new ArgumentNullException(nameof(messagingService));
            _participantService = participantService ?? throw new ArgumentNullException(nameof(participantService));
            _supportRequestSubscriptionService = supportRequestSubscriptionService ?? throw new ArgumentNullException(nameof(supportRequestSubscriptionService));
            _supportRequestAutoAssignmentService = supportRequestAutoAssignmentService ?? throw new ArgumentNullException(nameof(supportRequestAutoAssignmentService));
            _roomService = roomService ?? throw new ArgumentNullException(nameof(roomService));
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _encryptionManager = encryptionManager ?? throw new ArgumentNullException(nameof(encryptionManager));
            // The e-mail client is stored without a null check; SendSupportRequestNotifications
            // logs and skips sending when it is null.
            _emailServiceClient = emailServiceClient;
            _participantPreferenceService = participantPreferenceService;
            _chatAccessControlService = chatAccessControlService ?? throw new ArgumentNullException(nameof(chatAccessControlService));
        }

        #region ISupportRequestService

        /// <summary>
        /// Returns the provider's error code and the request with technician and device details
        /// stripped. A missing or disabled queue, or a queue whose channel does not cover the
        /// request type, gives 403 and a null request before anything is stored. On a zero code the
        /// caller's callback runs first, then the change event and e-mail go out together, and
        /// auto-assignment may be requested in the background.
        /// </summary>
        public async Task<(int, SupportRequest)> HandleSupportRequestSubmit(CommonUserEntity device, SupportRequestType supportRequestType, int queueId, Func<SupportRequest, Task> successfulResponse)
        {
            ArgumentNullException.ThrowIfNull(device);
            ArgumentNullException.ThrowIfNull(successfulResponse);

            string deviceExternalId = device.ExternalId;
            SupportQueue supportQueue = await _supportQueueService.GetSupportQueue(queueId);
            // IsRequestTypeSupported compares numeric enum values, so which types a queue accepts
            // depends on how SupportChannel is ordered.
            if (supportQueue == null || !supportQueue.Enabled || !IsRequestTypeSupported(supportRequestType, supportQueue.SupportChannel))
            {
                _logger.LogError("Support request submit failed: queue {Id} does not exist or disabled or doesn't support request type {Type}", queueId, supportRequestType);
                return (403, null);
            }

            // The OS id is serialized to JSON and stored with the request as its extras.
            SupportRequestExtras extras = new()
            {
                OsId = device.GetOsId()
            };

            (int errorCode, SupportRequestData supportRequestData) = await _supportRequestDataProvider.SubmitAsync(supportRequestType, queueId, deviceExternalId, JsonHelper.Serialize(extras), CancellationToken.None);
            // ToModel returns null when the provider returns no data. Because the status here is
            // New, it also clears TechId, TechName and AutoAssignmentTime.
            SupportRequest supportRequest = ToModel(supportRequestData);

            // A nonzero code with data means an existing request was returned, and a nonzero code
            // without data means the device had no access; those are the two branches below.
            if (errorCode == 0)
            {
                _logger.LogDebug("New support request created: {Id}, {DeviceId}", supportRequest.Id, deviceExternalId);
                ChatMetrics.IncrementSupportRequests();

                // The caller's response is awaited before any event or e-mail goes out, so an
                // exception from the callback stops both.
                await successfulResponse.Invoke(supportRequest);
                // Passing true sends the event through PublishToRemoteServersAsync. The e-mail
                // step catches its own exceptions, so only a publish failure can fault this
                // WhenAll.
                await Task.WhenAll(SendSupportRequestChangedEventToAllRemote(supportRequest, true), SendSupportRequestNotifications(supportRequest, supportQueue));

                // SendEventToAllLocalPeers checks the same two conditions and suppresses the local
                // New notification when both hold, so those queues rely on this auto-assign
                // request instead.
                if (supportQueue.NotificationState.HasFlag(SupportQueueNotificationState.Popup) && FeatureToggles.IsEnabled("MellerexPresenceTech"))
                {
                    // The task is not awaited, so the submit returns without waiting for the
                    // remote request; only a false result is logged here.
                    _ = Task.Run(async () =>
                    {
                        SupportRequestAutoAssignRequest request = new()
                        {
                            SupportRequest = supportRequest
                        };

                        bool success = await _messagingService.SendRequestToRemoteServerAsync(request);
                        if (!success)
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

            // device is not supposed to see technician details, so we need to remove tech info
            if (supportRequest != null)
            {
                // These assignments change the same instance that was already handed to the
                // callback and to the published events, after those awaits have completed.
                supportRequest.TechId = null;
                supportRequest.AutoAssignmentTime = null;
                supportRequest.DevId = null;
                supportRequest.DevName = null;
                supportRequest.OsId = null;
            }

            // A nonzero code is passed through unchanged from SubmitAsync, and the request may be
            // null on that path.
            return (errorCode, supportRequest);
        }

        /// <summary>
        /// Returns false only when the provider finds no request to cancel. Otherwise it publishes
        /// the change, forwarding isDeviceTriggered to choose the publish route, and removes the
        /// request's room if it has one.
        /// </summary>
        public async Task<bool> HandleSupportRequestCancel(int requestId, bool isDeviceTriggered)
        {
            SupportRequestData supportRequestData = await _supportRequestDataProvider.CancelAsync(requestId, CancellationToken.None);
            if (supportRequestData == null)
            {
                _logger.LogError("Support request not found: {Id}", requestId);
                return false;
            }

            SupportRequest supportRequest = ToModel(supportRequestData);

            _logger.LogDebug("Support request cancelled: {Id}", requestId);

            await SendSupportRequestChangedEventToAllRemote(supportRequest, isDeviceTriggered);
            // DeleteDialSession removes the room only when the cancelled request still carries a
            // room id.
            await DeleteDialSession(supportRequest);

            return true;
        }

        /// <summary>
        /// Assigns the request to the technician with a fresh room id, publishes the change, then
        /// creates the room. If room creation fails or is cancelled, the request is closed as
        /// unresolved and 408 is returned. If that close also fails, the result falls back to the
        /// failed-acceptance mapping. Success returns 200 with the assigned request.
        /// </summary>
        public async Task<(HttpStatusCode, SupportRequest)> HandleSupportRequestAccept(int requestId, Guid techId)
        {
            // The room id is generated before assignment so the provider stores it together with
            // the technician in a single AssignAsync call.
            Guid roomId = Guid.NewGuid();

            (bool success, SupportRequestData supportRequestData) = await _supportRequestDataProvider.AssignAsync(requestId, techId, roomId, CancellationToken.None);
            if (!success)
            {
                // A failed assignment maps to 404, 409, 410 or 400 depending on the returned data;
                // see HandleFailedSupportRequestAcceptance.
                return HandleFailedSupportRequestAcceptance(requestId, techId, supportRequestData);
            }

            SupportRequest supportRequest = ToModel(supportRequestData);
            _logger.LogDebug("Support request {Id} accepted by {TechId}", requestId, supportRequest.TechId);

            // The assignment is published before the room exists, so other servers see the request
            // as taken even if room creation later fails.
            await SendSupportRequestChangedEventToAllRemote(supportRequest, false);

            try
            {
                // While this entry exists, HandleRoomClosure returns false for this room instead
                // of resolving the request.
                _roomIdToSupportRequestId.TryAdd(roomId, requestId);

                CancellationTokenSource cancellationTokenSource = new();
                // TryAdd leaves an existing entry in place, so if one is already registered for
                // this request id, this new source is never reachable by a remote Closed event.
                _roomCreationCancellations.TryAdd(requestId, cancellationTokenSource);

                SupportQueue supportQueue = await _supportQueueService.GetSupportQueue(supportRequestData.QueueId);

                Room roomCreated;
                try
                {
                    // WaitAsync stops only the wait, not CreateSRRoom itself. A remote Closed
                    // event therefore surfaces here as an OperationCanceledException, which the
                    // catch turns into a null room.
                    roomCreated = await CreateSRRoom(roomId, supportRequest.DevId, techId.ToString(), supportQueue.SupportChannel).WaitAsync(cancellationTokenSource.Token);

                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to create room for support request {Id}: got exception: {Ex}", requestId, ex.Message);
                    roomCreated = null;
                }

                // A null room covers CreateSRRoom's own failures (unknown device or technician,
                // room service error) as well as cancellation and exceptions.
                if (roomCreated == null)
                {
                    _logger.LogError("Failed to create room for support request {Id}", requestId);

                    // When the close succeeds, the returned model is patched to Closed with no
                    // room so that the published event and the 408 response match the stored
                    // state.
                    if (await _supportRequestDataProvider.CloseUnResolvedAsync(requestId, CancellationToken.None))
                    {
                        supportRequest.Status = SupportRequestStatus.Closed;
                        supportRequest.RoomId = null;

                        await SendSupportRequestChangedEventToAllRemote(supportRequest, false);

                        return (HttpStatusCode.RequestTimeout, supportRequest);
                    }
                    _logger.LogError("Failed to close unresolved support request {Id} accepted by technician {TechId}", requestId, techId);

                    // Forcing Closed makes HandleFailedSupportRequestAcceptance skip the
                    // InProgress check and return 410 Gone with the request.
                    supportRequestData.Status = SupportRequestStatus.Closed;
                    return HandleFailedSupportRequestAcceptance(requestId, techId, supportRequestData);
                }

                return (HttpStatusCode.OK, supportRequest);
            }
            finally
            {
                // Both entries are removed on every exit path, including exceptions, so a later
                // closure of this room is handled normally.
                _roomIdToSupportRequestId.TryRemove(roomId, out _);
                _roomCreationCancellations.TryRemove(requestId, out _);
            }
        }

        /// <summary>
        /// Mirrors HandleSupportRequestCancel but always publishes with isDeviceTriggered false;
        /// returns false only when the provider finds nothing to resolve.
        /// </summary>
        public async Task<bool> HandleSupportRequestResolve(int requestId)
        {
            SupportRequestData supportRequestData = await _supportRequestDataProvider.ResolveAsync(requestId, CancellationToken.None);
            if (supportRequestData == null)
            {
                _logger.LogError("Support request not found: {Id}", requestId);
                return false;
            }

            SupportRequest supportRequest = ToModel(supportRequestData);

            _logger.LogDebug("Support request resolved: {Id}", requestId);

            await SendSupportRequestChangedEventToAllRemote(supportRequest, false);
            await DeleteDialSession(supportRequest);

            return true;
        }

        /// <summary>
        /// Republishes the first active request found for the room, so its updated ownership
        /// reaches other servers; does nothing if no active request uses the room.
        /// </summary>
        public async Task HandleRoomOwnerUpdated(Guid roomId)
        {
            IEnumerable<SupportRequestData> supportRequestsData = await _supportRequestDataProvider.GetActiveSupportRequestsByRoomIdsAsync(new[] { roomId }, CancellationToken.None);
            SupportRequestData supportRequestData = supportRequestsData?.FirstOrDefault();
            if (supportRequestData == null)
            {
                return;
            }

            SupportRequest supportRequest = ToModel(supportRequestData);
            await SendSupportRequestChangedEventToAllRemote(supportRequest, false);
        }

        /// <summary>
        /// Returns false without touching storage while an accept for this room is still creating
        /// it. Otherwise it resolves the request bound to the room, publishes it, and returns
        /// whether one was found.
        /// </summary>
        public async Task<bool> HandleRoomClosure(Guid roomId)
        {
            if (_roomIdToSupportRequestId.ContainsKey(roomId))
            {
                return false;
            }

            SupportRequestData supportRequestData = await _supportRequestDataProvider.ResolveAndGetByRoomIdAsync(roomId, CancellationToken.None);
            bool success = supportRequestData != null;

            _logger.LogDebug("Resolved support request by room id {RoomId} was successful: {Result}", roomId, success);

            if (success)
            {
                var sr = ToModel(supportRequestData);
                await SendSupportRequestChangedEventToAllRemote(sr, false);
            }

            return success;
        }

        /// <summary>
        /// Collects every request that involves a removed device or technician, then cancels New
        /// ones, resolves InProgress ones and leaves Closed ones alone. Finally it anonymizes the
        /// collected ids. A null list does nothing.
        /// </summary>
        public async Task HandleParticipantsRemoved(IEnumerable<CommonUserEntity> participants)
        {
            if (participants == null) return;

            List<string> devIds = new();
            List<Guid> techIds = new();

            // Keyed by request id, so a request that involves both a removed device and a removed
            // technician is cancelled or resolved once, with the last status read winning.
            Dictionary<int, SupportRequestStatus> supportRequestStatuses = new();
            foreach (CommonUserEntity participant in participants)
            {
                IList<SupportRequestData> supportRequests = new List<SupportRequestData>();

                switch (participant.Type)
                {
                    case ParticipantType.Device:
                        string devId = participant.ExternalId;
                        supportRequests = await _supportRequestDataProvider.GetByDeviceIdAsync(devId, CancellationToken.None);
                        devIds.Add(devId);
                        break;
                    case ParticipantType.User:
                        // A user whose external id is not a Guid is skipped entirely: none of its
                        // requests are touched and it is not passed to anonymization.
                        if (Guid.TryParse(participant.ExternalId, out Guid techId))
                        {
                            supportRequests = await _supportRequestDataProvider.GetByTechnicianIdAsync(techId, CancellationToken.None);
                            techIds.Add(techId);
                        }

                        break;
                }

                foreach (SupportRequestData request in supportRequests)
                {
                    supportRequestStatuses[request.Id] = request.Status;
                }
            }

            foreach (KeyValuePair<int, SupportRequestStatus> entry in supportRequestStatuses)
            {
                switch (entry.Value)
                {
                    case SupportRequestStatus.New:
                        await HandleSupportRequestCancel(entry.Key, false);
                        break;
                    case SupportRequestStatus.InProgress:
                        await HandleSupportRequestResolve(entry.Key);
                        break;
                }
            }

            // Runs after every cancel and resolve, so those calls work on records whose device and
            // technician ids have not yet been anonymized.
            await _supportRequestDataProvider.AnonymizeUsersAsync(devIds, techIds, CancellationToken.None);
        }

        /// <summary>
        /// A rename changes only what the dashboard shows, so it just sets the flag for the next
        /// SendDashboardUpdate cycle.
        /// </summary>
        public void HandleParticipantsRenamed()
        {
            MarkDashboardChanged();
        }

        /// <summary>
        /// Unlike HandleSupportRequestGetByDeviceId, this keeps device and technician fields; only
        /// New requests lose their technician details through ToModel.
        /// </summary>
        public async Task<IEnumerable<SupportRequest>> GetSupportRequestsByDeviceId(string devId)
        {
            IList<SupportRequestData> data = await _supportRequestDataProvider.GetByDeviceIdAsync(devId, CancellationToken.None);
            return ToModel(data);
        }

        public async Task<IEnumerable<SupportRequest>> HandleSupportRequestGetByDeviceId(string devId)
        {
            IList<SupportRequestData> data = await _supportRequestDataProvider.GetByDeviceIdAsync(devId, CancellationToken.None);
            // hideSensitiveInfo clears device, technician and auto-assignment fields on every
            // request, whatever its status.
            return ToModel(data, true);
        }

        public async Task<IEnumerable<SupportRequest>> HandleSupportRequestGetByTechnicianId(Guid techId)
        {
            IList<SupportRequestData> data = await _supportRequestDataProvider.GetByTechnicianIdAsync(techId, CancellationToken.None);
            // technicianInfoRequested keeps technician details even on New requests, which ToModel
            // would otherwise clear.
            return ToModel(data, technicianInfoRequested: true);
        }

        /// <summary>
        /// Builds one dashboard page from the queues the caller may see. It returns the filtered
        /// rows, the list size, non-zero counts per status and, when requested, chart data, and it
        /// records the row snapshot on config for later change detection.
        /// </summary>
        public async Task<SupportRequestFetchResponse> HandleSupportRequestDashFetch(string externalId, SupportRequestGetConfig config)
        {
            ArgumentNullException.ThrowIfNull(config);

            IList<int> allowedQueues = await _chatAccessControlService.GetAllowedSupportQueues(externalId);
            // If config.QueueId is not among the allowed queues, the filtered list is empty rather
            // than falling back to all allowed queues.
            IList<int> queues = config.QueueId.HasValue ? allowedQueues.Where(id => id == config.QueueId.Value).ToList() : allowedQueues;

            IList<SupportRequestData> data = await _supportRequestDataProvider.GetFilteredAsync(queues, config.Take, config.Skip, config.Status, config.Filter, config.SortBy, config.SortDesc, CancellationToken.None);
            List<SupportRequest> model = ToModel(data);

            var statByStatusArray = await _supportRequestDataProvider.GetStatByStatusAsync(queues, config.Filter, CancellationToken.None);
            // The stats array is indexed by the numeric status value. For example, counts [3, 5,
            // 2] give 10 without a status filter, or the single element at the status's index with
            // one.
            int listSize = !config.Status.HasValue ? statByStatusArray.Sum() : statByStatusArray[(int)config.Status.Value];

            SupportRequestFetchResponse res = new SupportRequestFetchResponse
            {
                Requests = model,
                ListSize = listSize,
                StatsByStatus = UnmapNonzeroStatCounts(statByStatusArray),
            };

            // The return value is ignored here; the call only stores the (id, hash) snapshot on
            // config so that SendDashboardUpdate can later tell whether these rows changed.
            UpdateGridState(config, data);

            if (config.IncludeCharts)
            {
                // This uses allowedQueues rather than the filtered list, so a user with several
                // allowed queues gets the per-queue chart across all of them even when config
                // selects one queue.
                bool multipleQueues = allowedQueues.Count > 1;
                var (avgPickupTime, avgResolutionTime) = await _supportRequestDataProvider.GetAverageTimeAsync(queues, config.Filter, CancellationToken.None);
                res.AvgReqPickupTime = avgPickupTime;
                res.AvgReqResolutionTime = avgResolutionTime;
                var byType = await _supportRequestDataProvider.GetStatByTypeAsync(queues, config.Filter, CancellationToken.None);
                res.ChartDataByType = UnmapNonzeroStatCounts(byType);

                if (multipleQueues)
                {
                    res.ChartDataByQueue = await _supportRequestDataProvider.GetStatByQueueAsync(allowedQueues, config.Filter, CancellationToken.None);
                }
                else
                {
                    // The by-status counts are fetched again instead of reusing statByStatusArray,
                    // and they are stored in the chart field rather than in StatsByStatus.
                    byType = await _supportRequestDataProvider.GetStatByStatusAsync(queues, config.Filter, CancellationToken.None);
                    res.ChartDataByStatus = UnmapNonzeroStatCounts(byType);
                }
            }

            return res;
        }

        /// <summary>
        /// Handles a change event from another server. A Closed status for a request whose room is
        /// still being created cancels that wait, which drives HandleSupportRequestAccept into its
        /// close-as-unresolved path. Local peers are then notified and the dashboard is marked.
        /// </summary>
        public async Task HandleSupportRequestEventXds(SupportRequest supportRequest)
        {
            if (supportRequest.Status == SupportRequestStatus.Closed && _roomCreationCancellations.TryGetValue(supportRequest.Id, out CancellationTokenSource cancellationTokenSource))
            {
                cancellationTokenSource.Cancel();
            }

            await HandleSupportRequestChanged(supportRequest);
        }

        /// <summary>
        /// Forwards a change to the device that owns the request. It does nothing when the device
        /// has no participant id or no live connection, and it clears device, technician and timing
        /// fields on the passed object before sending.
        /// </summary>
        public async Task HandleSupportRequestEventLandanix(SupportRequest supportRequest)
        {
            ArgumentNullException.ThrowIfNull(supportRequest);

            string externalId = supportRequest.DevId;
            Guid? deviceParticipantId = await _participantService.GetParticipantIdByExternalId(externalId);

            if (!deviceParticipantId.HasValue)
            {
                return;
            }

            // Only the first connection found for the device receives the event; any other
            // connection of the same participant gets nothing.
            ISignalingConnection device = _connectionManager.GetByUserId(deviceParticipantId.Value)?.FirstOrDefault();
            if (device == null)
            {
                return;
            }

            // Send notification to device without technician info
            supportRequest.DevId = null;
            supportRequest.DevName = null;
            supportRequest.TechId = null;
            supportRequest.TechName = null;
            supportRequest.AssignmentTime = null;
            supportRequest.EndTime = null;

            SupportRequestChangedEvent message = new() { Request = supportRequest };
            var unifiedMessage = UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupEventPayload("SR_CHANGE", null)
                .SetupContent(message)
                .Build<SupportRequestChangedEvent>();

            await device.Send(unifiedMessage);
        }

        /// <summary>
        /// Returns how many timed-out requests were actually cancelled. A fetch failure is logged
        /// and counts as 0. The token is checked only between items, because each cancel itself
        /// runs with CancellationToken.None.
        /// </summary>
        public async Task<int> CloseTimedOutRequests(int? numMax, CancellationToken cancellationToken)
        {
            IList<int> requests;
            try
            {
                requests = await _supportRequestDataProvider.GetTimedOutAsync(numMax, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to get support requests by timeout: got exception: {Ex}", ex);
                return 0;
            }

            if (requests is not { Count: > 0 })
            {
                return 0;
            }

            int count = 0;

            foreach (int id in requests)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                if (await HandleSupportRequestCancel(id, false))
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// Parses sorting first and throws ArgumentException on an unknown value, then writes one
        /// zip entry with a header row and one CSV line per request. The data provider calls back
        /// for each row, so records are written as they arrive. The response stream is left open
        /// because the archive is created with leaveOpen true.
        /// </summary>
        public async Task StreamSupportRequestsCsv(Guid techId, SupportRequestCsvGetConfig config, string csvFileName, Stream responseStream)
        {
            ArgumentNullException.ThrowIfNull(config);
            ArgumentNullException.ThrowIfNull(responseStream);

            if (!TryParseSorting(config.SortBy, out SupportRequestSortingNames? sortBy, out bool desc))
            {
                throw new ArgumentException("Unexpected 'SortBy' value: " + config.SortBy, nameof(config));
            }

            IList<int> allowedQueues = await _chatAccessControlService.GetAllowedSupportQueues(techId.ToString());
            IList<int> queues = config.QueueId.HasValue ? allowedQueues.Where(id => id == config.QueueId.Value).ToList() : allowedQueues;

            using ZipArchive uploadZipArchive = new(responseStream, ZipArchiveMode.Create, true);
            ZipArchiveEntry uploadZipEntry = uploadZipArchive.CreateEntry(csvFileName, CompressionLevel.SmallestSize);
            using Stream zipStream = uploadZipEntry.Open();

            using StreamWriter zipWriter = new(zipStream, new UTF8Encoding(true));

            // Header names are joined without quoting, and their order must match
            // config.ColumnNames, which WriteLine uses for each data row.
            zipWriter.WriteLine(string.Join(',', config.ColumnNames.Select(c => c.TranslatedColumn)));

            // One timestamp is captured up front so that every row's elapsed time is measured
            // against the same instant.
            DateTime timeNow = DateTime.UtcNow;
            await _supportRequestDataProvider.GetFilteredAsync(WriteLineForDataObject, queues, config.Status, config.Filter, sortBy, desc, CancellationToken.None);

            Task WriteLineForDataObject(SupportRequestData data)
            {
                return WriteLine(zipWriter, config.ColumnNames, data, timeNow);
            }
        }

        /// <summary>
        /// Closes all New requests, in one queue or as the provider decides for a null queue id,
        /// cancels their auto-assignment timers and publishes each change. When nothing was closed
        /// and a queue was given, a placeholder event with id 0 is published instead.
        /// </summary>
        public async Task CloseAllNewRequests(int? queueId)
        {
            IList<SupportRequestData> data = await _supportRequestDataProvider.CloseAllNewAsync(queueId, CancellationToken.None);
            if (data is null or { Count: 0 })
            {
                if (queueId.HasValue)
                {
                    // If we didn't close any requests because none were opened, we still need to update the 0 row in the grid
                    SupportRequest sr = new SupportRequest()
                    {
                        Id = 0, // this is the special value overriding the ID to 0 that Das expects for closing OOS empty row updates
                        QueueId = queueId.Value,
                        Status = SupportRequestStatus.Closed
                    };
                    // SendEventToAllLocalPeers returns early for id 0, so if this event comes back
                    // through HandleSupportRequestEventXds, its only local effect is marking the
                    // dashboard as changed.
                    await SendSupportRequestChangedEventToAllRemote(sr, false);
                }
                return;
            }

            List<Task> autoAssignCancelTasks = new List<Task>();

            foreach (var supportRequestData in data)
            {
                SupportRequest supportRequest = ToModel(supportRequestData);
                // Timer cancellation runs on the thread pool alongside the publish, and all of
                // these tasks are awaited together below.
                autoAssignCancelTasks.Add(Task.Run(() => _supportRequestAutoAssignmentService.CancelAutoAssignmentTimeout(supportRequest)));
                autoAssignCancelTasks.Add(SendSupportRequestChangedEventToAllRemote(supportRequest, false));
            }
            await Task.WhenAll(autoAssignCancelTasks);
        }

        /// <summary>
        /// Atomically reads and clears the flag, so several marks between two calls produce one
        /// true and then false until the next mark.
        /// </summary>
        public bool DashboardChanged()
        {
            return Interlocked.Exchange(ref _dashboardChanged, 0) != 0;
        }

        /// <summary>
        /// For each subscriber with a stored config, sends an SR_DASH_CHANGE event. Subscribers
        /// without DynamicGridUpdate get the event with no data filled in. The queries run one
        /// subscriber at a time; only the sends are collected and awaited together.
        /// </summary>
        public async Task SendDashboardUpdate(CancellationToken cancellationToken)
        {
            List<Task> tasks = new();

            foreach (ISignalingConnection connection in _supportRequestSubscriptionService.GetSubscribers())
            {
                SupportRequestGetConfig config = _supportRequestSubscriptionService.GetSubscription(connection);
                if (config == null)
                {
                    continue;
                }

                SupportRequestDashChangedEvent messageBody = new();

                if (config.DynamicGridUpdate)
                {
                    // A connection without a user passes a null external id to the access service.
                    IList<int> allowedQueues = await _chatAccessControlService.GetAllowedSupportQueues(connection.User?.ExternalId);
                    IList<int> queues = config.QueueId.HasValue
                        ? allowedQueues.Where(id => id == config.QueueId.Value).ToList()
                        : allowedQueues;

                    var statByStatusArray = await _supportRequestDataProvider.GetStatByStatusAsync(queues, config.Filter, CancellationToken.None);

                    int total = statByStatusArray.Sum();
                    Dictionary<int, int> statsByStatus = UnmapNonzeroStatCounts(statByStatusArray);

                    IList<SupportRequestData> data = await _supportRequestDataProvider.GetFilteredAsync(queues, config.Take, config.Skip, config.Status, config.Filter, config.SortBy, config.SortDesc, CancellationToken.None);

                    // This compares against the snapshot left on the same config by the previous
                    // fetch or update, then replaces it with the new one.
                    bool changed = UpdateGridState(config, data);

                    // Rows are sent only when ids, order or hashes changed. Counts and list size
                    // are sent on every update.
                    messageBody.Requests = changed ? ToModel(data) : null;
                    messageBody.ListSize = !config.Status.HasValue ? total : statByStatusArray[(int)config.Status.Value];
                    messageBody.StatsByStatus = statsByStatus;

                    if (config.IncludeCharts)
                    {
                        bool multipleQueues = allowedQueues.Count > 1;
                        var byType = await _supportRequestDataProvider.GetStatByTypeAsync(queues, config.Filter, CancellationToken.None);
                        Dictionary<int, int> chartDataByType = UnmapNonzeroStatCounts(byType);

                        var (avgPickupTime, avgResolutionTime) = await _supportRequestDataProvider.GetAverageTimeAsync(queues, config.Filter, CancellationToken.None);

                        messageBody.ChartDataByType = chartDataByType;
                        messageBody.AvgReqPickupTime = avgPickupTime;
                        messageBody.AvgReqResolutionTime = avgResolutionTime;

                        if (multipleQueues)
                        {
                            messageBody.ChartDataByQueue = await _supportRequestDataProvider.GetStatByQueueAsync(allowedQueues, config.Filter, CancellationToken.None);
                        }
                        else
                        {
                            byType = await _supportRequestDataProvider.GetStatByStatusAsync(queues, config.Filter, CancellationToken.None);
                            messageBody.ChartDataByStatus = UnmapNonzeroStatCounts(byType);
                        }
                    }
                }

                var unifiedMessage = UnifiedMessageBuilder.Instance
                    .SetupHeader()
                    .SetupEventPayload("SR_DASH_CHANGE", null)
                    .SetupContent(messageBody)
                    .Build<SupportRequestDashChangedEvent>();

                tasks.Add(connection.Send(unifiedMessage));
            }

            await Task.WhenAll(tasks);
        }

        public async Task<IEnumerable<SupportRequest>> GetActiveSupportRequestByRooms(IEnumerable<Guid> roomIds)
        {
            IEnumerable<SupportRequestData> supportRequestsData = await _supportRequestDataProvider.GetActiveSupportRequestsByRoomIdsAsync(roomIds, CancellationToken.None);
            return ToModel(supportRequestsData);
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Submit passes true and cancel forwards its caller's flag; every other call passes false
        /// and so goes through PublishAsync.
        /// </summary>
        private async Task SendSupportRequestChangedEventToAllRemote(SupportRequest supportRequest, bool isDeviceTriggered = false)
        {
            PubSubSupportRequestChangedEvent supportRequestChanged = new()
            {
                SupportRequest = supportRequest,
            };

            if (isDeviceTriggered)
            {
                await _messagingService.PublishToRemoteServersAsync(supportRequestChanged);
            }
            else
            {
                await _messagingService.PublishAsync(supportRequestChanged);
            }
        }

        /// <summary>
        /// Notifies local peers first and sets the dashboard flag only after that await completes.
        /// </summary>
        private async Task HandleSupportRequestChanged(SupportRequest supportRequest)
        {
            await SendEventToAllLocalPeers(supportRequest);
            MarkDashboardChanged();
        }

        private async Task SendEventToAllLocalPeers(SupportRequest supportRequest)
        {
            // Id 0 is the placeholder that CloseAllNewRequests sends when nothing was closed, so
            // there is no real request to announce.
            if (supportRequest.Id == 0)
            {
                return;
            }

            SupportQueue queue = await _supportQueueService.GetSupportQueue(supportRequest.QueueId);
            if (queue == null)
            {
                _logger.LogError("SendNotificationToAllLocalUsers(): failed to get queue with ID {QueueId}", supportRequest.QueueId);
                return;
            }

            // A New request is announced only when its queue has the Audible flag and not both
            // Popup and the feature toggle; changes to any other status are always announced. The
            // Notification field is filled only for New requests.
            bool newRequest = supportRequest.Status == SupportRequestStatus.New;
            if (newRequest)
            {
                if (!queue.NotificationState.HasFlag(SupportQueueNotificationState.Audible))
                {
                    return;
                }
                else if (queue.NotificationState.HasFlag(SupportQueueNotificationState.Popup) && FeatureToggles.IsEnabled("MellerexPresenceTech"))
                {
                    return;
                }
            }

            SupportRequestChangedEvent messageBody = new()
            {
                Request = supportRequest,
                Notification = newRequest ? queue.NotificationState : null
            };

            // The filter is awaited once for each local connection, so a slow access or preference
            // lookup delays the whole fan-out.
            await _connectionManager.SendEventToFilteredLocalPeersAsync("SR_CHANGE", connection => IsAllowedToReceiveTechPresenceNotification(connection, messageBody), messageBody);
        }

        /// <summary>
        /// Grants a connection the event when its user may see the request's queue. It also
        /// requires either no preference service, a user id that is not a Guid, the assigned
        /// technician, or the SupportRequest access right with notifications not muted. On an
        /// exception it returns whether the last access check had passed. For example, a failure in
        /// the preference lookup still delivers the event, while a failure inside CheckAccess does
        /// not.
        /// </summary>
        private async Task<bool> IsAllowedToReceiveTechPresenceNotification(ISignalingConnection connection, SupportRequestChangedEvent message)
        {
            bool accessVerified = false;
            try
            {
                SupportRequest request = message.Request;
                bool isAllowedSupportQueue = await _chatAccessControlService.IsSupportQueueAllowed(connection.User, request.QueueId);
                if (!isAllowedSupportQueue)
                    return false;

                accessVerified = true;

                // no need to check for muted notifications, as it is not enabled yet, so no matter what a user by default is supposed to receive notification.
                if (_participantPreferenceService.Value == null)
                    return true;

                // A user id that is not a Guid cannot carry preferences or a technician match, so
                // such a connection is admitted on queue access alone.
                if (!Guid.TryParse(connection?.User?.ExternalId, out Guid userExternalId))
                    return true;

                // actual participant assigned id to support request
                bool isActualAssignedTech = request.TechId == userExternalId;
                if (isActualAssignedTech)
                    return true;

                // Reset before CheckAccess so that an exception thrown inside it excludes the
                // connection.
                accessVerified = false;
                AccessControlResult result = await connection.CheckAccess("SupportRequest");
                if (!result.HasAccess)
                    return false;

                accessVerified = true;

                ParticipantPreference preferences = await _participantPreferenceService.Value.GetCachedUserPreferences(userExternalId);
                // Missing preferences count as not muted.
                return preferences?.MuteSupportRequestNotifications != true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while filtering connection");
                return accessVerified;
            }
        }

        /// <summary>
        /// Sends an e-mail only when the queue has both an e-mail config id and a non-empty
        /// recipient list. Every failure is logged rather than thrown, so a submit never fails
        /// because of e-mail.
        /// </summary>
        private async Task SendSupportRequestNotifications(SupportRequest supportRequest, SupportQueue supportQueue)
        {
            // if email is configured
            if (supportQueue.NotificationEmailConfigId != null &&
                !string.IsNullOrEmpty(supportQueue.NotificationEmailList))
            {
                if (_emailServiceClient == null)
                {
                    _logger.LogError("Can't send e-mail notification: no e-mail service provided");
                }
                else
                {
                    try
                    {
                        NotificationEmailModel emailModel = new NotificationEmailModel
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
                                { "Type", GetDisplayNameForSupportRequestType(supportRequest.Type) }
                            }
                        };

                        const string identityName = "SystemAdmin";
                        // A fresh token is generated for every notification and applied to the
                        // client's shared connection just before sending.
                        string identityToken = _encryptionManager.GenerateXdsToken(identityName, "true", 100);
                        _emailServiceClient.Connection.ApplyToken(identityToken);

                        await _emailServiceClient.SendNotification(emailModel, supportQueue.NotificationEmailConfigId.Value);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to send e-mail notification: got exception");
                    }
                }
            }
        }

        /// <summary>
        /// Safe to call with a null request or with no room id; the room removal is awaited with
        /// the second argument set to true.
        /// </summary>
        private async Task DeleteDialSession(SupportRequest supportRequest)
        {
            if (supportRequest?.RoomId != null)
            {
                Guid roomId = supportRequest.RoomId.Value;
                await _roomService.RemoveAsync(roomId, true);
            }
        }

        #endregion

        /// <summary>
        /// Maps a failed assignment to a status code. No data gives 404; InProgress for another
        /// technician gives 409; Closed gives 410. Anything else gives 400, including InProgress
        /// for the same technician and a still-New request.
        /// </summary>
        private (HttpStatusCode statusCode, SupportRequest supportRequest) HandleFailedSupportRequestAcceptance(int requestId, Guid techId, SupportRequestData supportRequestData)
        {
            if (supportRequestData == null)
            {
                _logger.LogError("Support request not found: {Id}", requestId);
                return (HttpStatusCode.NotFound, null);
            }

            SupportRequest supportRequest = ToModel(supportRequestData);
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
        /// Writes one CSV row in the column order from config. Text fields are wrapped in quotes;
        /// elapsed time is blank for Closed requests; resolution time is blank when absent. An
        /// unknown column id throws NotSupportedException, which stops the export partway through
        /// the stream.
        /// </summary>
        private async Task WriteLine(StreamWriter writer, IList<SupportRequestTranslatedColumn> columns, SupportRequestData data, DateTime timeNow)
        {
            SupportRequest model = ToModel(data);
            await writer.WriteLineAsync(string.Join(',', columns.Select(c => c.ColumnId switch
            {
                SupportRequestSortingNames.RequestId => $"\"{model.PubId}\"",
                SupportRequestSortingNames.QueueName => $"\"{model.QueueName}\"",
                SupportRequestSortingNames.RequestType => GetDisplayNameForSupportRequestType(model.Type),
                SupportRequestSortingNames.Status => GetDisplayNameForSupportRequestStatus(model.Status),
                SupportRequestSortingNames.CreationTime => data.CreationTime.ToString(),
                SupportRequestSortingNames.ElapsedTime => data.Status == SupportRequestStatus.Closed ? string.Empty : FormatElapsedTime(timeNow - data.CreationTime),
                SupportRequestSortingNames.ResolutionTimeMs => model.ResTimeMs.HasValue ? FormatElapsedTime(model.ResTimeMs.Value) : string.Empty,
                SupportRequestSortingNames.EndTime => data.EndTime.ToString(),
                SupportRequestSortingNames.DeviceName => $"\"{model.DevName}\"",
                SupportRequestSortingNames.TechName => $"\"{model.TechName}\"",
                _ => throw new NotSupportedException($"Unsupported column: {c.ColumnId}")
            })));
        }

        private static string FormatElapsedTime(TimeSpan time)
        {
            return FormatElapsedTime((long)time.TotalMilliseconds);
        }

        /// <summary>
        /// Rounds down to whole minutes. 59,999 ms gives 0 minutes and the less-than-one-minute
        /// text; 1,800,000 ms gives 30 minutes; 3,725,000 ms gives 62 minutes, which DivRem splits
        /// into 1 hour and 2 minutes.
        /// </summary>
        private static string FormatElapsedTime(long milliseconds)
        {
            long minutes = milliseconds / 60000;
            if (minutes == 0)
            {
                return string.Format(Resources.Time_Less_Than_One_Minute_Short);
            }

            (long hours, long restMinutes) = Math.DivRem(minutes, 60);
            // The minutes-only format is used when hours is 0, which here means 1 to 59 minutes.
            return hours == 0 ? FormatMinute(minutes) : FormatHourMinute(hours, restMinutes);
        }

        private static string FormatMinute(long minutes)
        {
            return string.Format(Resources.Time_Minute_Short, minutes);
        }

        private static string FormatHourMinute(long hours, long minutes)
        {
            return string.Format(Resources.Time_Hour_Minute_Short, hours, minutes);
        }

        /// <summary>
        /// Any type outside the three listed ones yields an empty string, both in the CSV and in
        /// the e-mail template.
        /// </summary>
        private static string GetDisplayNameForSupportRequestType(SupportRequestType type)
        {
            return type switch
            {
                SupportRequestType.Text => Resources.SupportRequest_Type_Text,
                SupportRequestType.AudioCall => Resources.SupportRequest_Type_AudioCall,
                SupportRequestType.VideoCall => Resources.SupportRequest_Type_VideoCall,
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Any status outside the three listed ones yields an empty string in the CSV.
        /// </summary>
        private static string GetDisplayNameForSupportRequestStatus(SupportRequestStatus type)
        {
            return type switch
            {
                SupportRequestStatus.New => Resources.SupportRequest_Status_New,
                SupportRequestStatus.InProgress => Resources.SupportRequest_Status_InProgress,
                SupportRequestStatus.Closed => Resources.SupportRequest_Status_Closed,
                _ => string.Empty,
            };
        }
        /// <summary>
        /// A plain write is enough here because the only reader clears the flag with
        /// Interlocked.Exchange, so no mark can be lost between the read and the reset.
        /// </summary>
        private void MarkDashboardChanged()
        {
            _dashboardChanged = 1;
        }

        /// <summary>
        /// Returns null for null data. hideSensitiveInfo clears device, technician and
        /// auto-assignment fields. Otherwise a New request loses its technician fields unless
        /// technicianInfoRequested is set. For example, an InProgress request keeps all its fields
        /// when both flags are false.
        /// </summary>
        private SupportRequest ToModel(SupportRequestData data, bool hideSensitiveInfo = false, bool technicianInfoRequested = false)
        {
            if (data == null)
            {
                return null;
            }

            SupportRequest model = data.ToModel();
            if (hideSensitiveInfo)
            {
                model.DevId = null;
                model.DevName = null;
                model.TechId = null;
                model.TechName = null;
                model.AutoAssignmentTime = null;
            }
            else if (model.Status == SupportRequestStatus.New && !technicianInfoRequested)
            {
                model.TechId = null;
                model.TechName = null;
                model.AutoAssignmentTime = null;
            }

            return model;
        }

        /// <summary>
        /// Builds an (id, hash) snapshot of the rows. Because SequenceEqual compares in order, a
        /// reordering also counts as a change. It stores the snapshot on config and returns true on
        /// the first call, when no earlier snapshot exists.
        /// </summary>
        bool UpdateGridState(SupportRequestGetConfig config, IList<SupportRequestData> data)
        {
            ValueTuple<int, Guid>[] gridState = data.Select(sr => (sr.Id, sr.GetHash())).ToArray();
            bool changed = config.CurrentGridState == null || !config.CurrentGridState.SequenceEqual(gridState);
            config.CurrentGridState = gridState;

            return changed;
        }

        /// <summary>
        /// Applies the single-item ToModel to each item, keeping input order; null entries become
        /// null models.
        /// </summary>
        private List<SupportRequest> ToModel(IEnumerable<SupportRequestData> source, bool hideTechInfo = false, bool technicianInfoRequested = false)
        {
            List<SupportRequest> result = new();
            foreach (SupportRequestData supportRequestData in source)
            {
                result.Add(ToModel(supportRequestData, hideTechInfo, technicianInfoRequested));
            }

            return result;
        }

        /// <summary>
        /// Returns the task of a local async function that resolves both participants and asks the
        /// room service to create a support room. Any lookup or creation failure is logged and
        /// yields null instead of throwing.
        /// </summary>
        private Task<Room> CreateSRRoom(Guid roomId, string devExternalId, string techExternalId, SupportChannel supportChannel)
        {
            return CreateSRRoomInternal();

            async Task<Room> CreateSRRoomInternal()
            {
                // The device is loaded as a full participant because its internal Id is needed as
                // a room member; for the technician only the id is fetched.
                MellerexParticipant device = await _participantService.GetByExternalId(devExternalId);
                if (device == null)
                {
                    _logger.LogError("Failed to get device participant ID by external ID {Id}", devExternalId);
                    return null;
                }

                Guid? techId = await _participantService.GetParticipantIdByExternalId(techExternalId);
                if (techId == null)
                {
                    _logger.LogError("Failed to get technician participant ID by external ID {Id}", techExternalId);
                    return null;
                }

                // The technician owns the room, and the room lists exactly two participants, the
                // technician and the device.
                Room room = new()
                {
                    Id = roomId,
                    OwnerId = (Guid)techId,
                    RoomType = Dratavo.DorriRo.LiveSupport.Share.Model.Room.RoomType.Support,
                    Participants = new List<RoomParticipant>(2)
                    {
                        new()
                        {
                            UserId = (Guid)techId,
                        },
                        new()
                        {
                            UserId = device.Id,
                        }
                    },
                    SupportChannel = supportChannel
                };

                try
                {
                    // The room service gets a 10-second timeout. The caller's WaitAsync may still
                    // cancel earlier if a Closed event arrives.
                    return await _roomService.CreateAsync(room, TimeSpan.FromSeconds(10));
                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to create a room: {ExMessage}", ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Turns an array indexed by numeric enum value into a dictionary of its non-zero entries.
        /// For example, [0, 4, 0, 2] becomes {1: 4, 3: 2}, and an all-zero array gives an empty
        /// dictionary.
        /// </summary>
        private static Dictionary<int, int> UnmapNonzeroStatCounts(int[] arr)
        {
            Dictionary<int, int> result = new();

            for (int i = 0; i < arr.Length; ++i)
            {
                if (arr[i] != 0)
                {
                    result[i] = arr[i];
                }
            }

            return result;
        }

        #region Start: Utilities

        /// <summary>
        /// Parses an optional leading '+' (ascending) or '-' (descending) followed by a
        /// case-sensitive enum name. Null or empty succeeds with no sort. "-CreationTime" gives
        /// CreationTime with desc true, while a bare "+" fails because the remaining text is empty.
        /// Enum.TryParse also accepts numeric strings.
        /// </summary>
        public bool TryParseSorting(string str, out SupportRequestSortingNames? sortBy, out bool desc)
        {
            sortBy = null;
            desc = false;

            if (string.IsNullOrEmpty(str))
            {
                return true;
            }

            if (str[0] == '+')
            {
                str = str.Substring(1);
            }
            else if (str[0] == '-')
            {
                desc = true;
                str = str.Substring(1);
            }

            if (Enum.TryParse(str, false, out SupportRequestSortingNames sbn))
            {
                sortBy = sbn;
                return true;
            }

            return false;
        }
        #endregion

        bool IsRequestTypeSupported(SupportRequestType requestType, SupportChannel queueSupportChannel)
        {
            // Compares the numeric type value plus one with the numeric channel value. For a type
            // whose value is 1, a channel of 2 or higher passes and a channel of 1 fails.
            return (int)requestType + 1 <= (int)queueSupportChannel;
        }
    }
}
