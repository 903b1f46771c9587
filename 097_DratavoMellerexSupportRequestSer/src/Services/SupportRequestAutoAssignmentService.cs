/*
 * Automatically assigns support requests to eligible technicians and gives each assignment a
 * 15-second timeout. A request enters through HandleAutoAssignmentRequest or through the per-queue
 * sweep in RunAutoAssignment. The data provider makes the assignment, the technician gets an
 * "SR_CHANGE" event over the connection manager, and TrackTechnicianTimeout starts a cancellable
 * delay. When the delay expires or the technician becomes unavailable, OnAutoAssignmentTimeout
 * either releases the request or has the provider re-assign it. Timer state lives in two shared
 * dictionaries, and CancelTimer removes from both, deciding whether a timeout still fires.
 */
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.AccessControl;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Presence;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.Services;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SupportRequestService.Implementation.Data;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;
using System.Collections.Concurrent;

namespace Dratavo.Mellerex.SupportRequestService.Implementation.Services;

public class SupportRequestAutoAssignmentService : ISupportRequestAutoAssignmentService
{
    /// <summary>
    /// Seconds a technician has before an auto-assignment times out; the same value is sent to
    /// clients as TimeoutSec.
    /// </summary>
    private const int AutoAssignmentTimeoutSec = 15;

    /// <summary>
    /// Pending timeouts keyed by support request id. An entry exists only while its delay may still
    /// be acted on, so removing it is what claims the right to handle that timeout.
    /// </summary>
    private readonly ConcurrentDictionary<int, (SupportRequestData Request, CancellationTokenSource TokenSource)> _autoAssignmentTimers = new ConcurrentDictionary<int, (SupportRequestData Request, CancellationTokenSource TokenSource)>();
    /// <summary>
    /// The same pending requests grouped by technician id (TechId), so all of one technician's
    /// timeouts can be processed at once when they become unavailable.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<int, SupportRequestData>> _timersByTechnician = new ConcurrentDictionary<Guid, ConcurrentDictionary<int, SupportRequestData>>();
    /// <summary>
    /// Guards additions to and removals from the per-technician inner dictionaries, so an inner
    /// dictionary that looks empty cannot be dropped while another thread is adding to it.
    /// </summary>
    private readonly object _technicianTimersLock = new object();
    /// <summary>
    /// Set to 1 by OnTechnicianAvailable and read-and-reset by GotAutoAssignmentEvents; several
    /// signals between two reads collapse into one.
    /// </summary>
    private int _autoAssignmentEvents;

    private readonly ILogger<SupportRequestAutoAssignmentService> _logger;
    private readonly ISupportRequestDataProvider _supportRequestDataProvider;
    private readonly ISupportQueueService _supportQueueService;
    private readonly IMessagingService _messagingService;
    private readonly IParticipantService _participantService;
    private readonly Lazy<IParticipantPreferenceService> _participantPreferenceService;
    private readonly IAccessControlService _accessControlService;
    private readonly IConnectionManager _connectionManager;

    public SupportRequestAutoAssignmentService(
        ILogger<SupportRequestAutoAssignmentService> logger,
        ISupportRequestDataProvider supportRequestDataProvider,
        ISupportQueueService supportQueueService,
        IMessagingService messagingService,
        IParticipantService participantService,
        Lazy<IParticipantPreferenceService> participantPreferenceService,
        IAccessControlService accessControlService,
        IConnectionManager connectionManager)
    {
        _logger = logger;
        _supportRequestDataProvider = supportRequestDataProvider;
        _supportQueueService = supportQueueService;
        _messagingService = messagingService;
        _participantService = participantService;
        _participantPreferenceService = participantPreferenceService;
        _accessControlService = accessControlService;
        _connectionManager = connectionManager;
    }

    /// <summary>
    /// Assigns a single request: finds its queue, collects eligible technicians, lets the provider
    /// pick one, then notifies and starts the timeout. Unlike the queue sweep, this path does not
    /// check the queue's SendByTechFinder flag or the feature toggle.
    /// </summary>
    public async Task HandleAutoAssignmentRequest(SupportRequest supportRequest)
    {
        ArgumentNullException.ThrowIfNull(supportRequest, nameof(supportRequest));

        var queue = await _supportQueueService.GetSupportQueue(supportRequest.QueueId);
        if (queue == null)
        {
            return;
        }

        var userIds = await ListTechnicianIdsWhoAreEligibleForQueueAutoAssignment(queue.Id);
        if (userIds == null || userIds.Count == 0)
        {
            return;
        }

        var assignedRequest = await _supportRequestDataProvider.AutoAssignAsync(userIds, supportRequest.Id, CancellationToken.None);
        if (assignedRequest == null)
        {
            return;
        }

        await OnAutoAssignmentSucceeded(assignedRequest, queue);

        // The timeout clock starts only after the notification send has completed.
        TrackTechnicianTimeout(assignedRequest);
    }

    public void CancelAutoAssignmentTimeout(SupportRequest supportRequest)
    {
        ArgumentNullException.ThrowIfNull(supportRequest, nameof(supportRequest));

        // An unassigned request keeps its timer. Any other status cancels the pending timeout, and
        // CancelTimer does nothing when no timer exists.
        if (supportRequest.Status == SupportRequestStatus.Unassigned)
        {
            return;
        }

        CancelTimer(supportRequest.Id);
    }

    public async Task OnQueueChangedEvent(int queueId)
    {
        // A null queue is passed on and stops at the gate in RunAutoAssignment.
        var supportQueue = await _supportQueueService.GetSupportQueue(queueId);
        await RunAutoAssignment(supportQueue);
    }

    /// <summary>
    /// Only raises the flag; a sweep happens when a caller later sees GotAutoAssignmentEvents
    /// return true.
    /// </summary>
    public void OnTechnicianAvailable() => _autoAssignmentEvents = 1;

    public async Task OnTechnicianUnavailable(Guid userId)
    {
        // Timers are keyed by the participant's external id parsed as a Guid, so the user id is
        // translated first; non-user participants or unparsable ids end here.
        var technicianId = await GetTechnicianExternalId(userId);
        if (!technicianId.HasValue)
        {
            return;
        }

        _logger.LogDebug("OnTechnicianUnavailable: technician {Technician} ({UserId})", technicianId, userId);

        // The group is detached first, but each request is still in _autoAssignmentTimers, so
        // CancelTimer inside OnAutoAssignmentTimeout returns true and the timeout is processed now
        // rather than after the delay.
        if (_timersByTechnician.TryRemove(technicianId.Value, out var technicianTimers))
        {
            foreach (var timer in technicianTimers)
            {
                var data = timer.Value;
                await OnAutoAssignmentTimeout(data);
            }
        }
    }

    /// <summary>
    /// Exchange returns the old value and stores 0 in one step. Example: two OnTechnicianAvailable
    /// calls followed by two calls here yield true, then false.
    /// </summary>
    public bool GotAutoAssignmentEvents() => Interlocked.Exchange(ref _autoAssignmentEvents, 0) != 0;

    public async Task RunAutoAssignment()
    {
        var allQueues = await _supportQueueService.GetAllSupportQueues();
        // A null or empty queue list does nothing; otherwise queues are swept one after another.
        if (!(allQueues?.Count > 0))
        {
            return;
        }

        foreach (var supportQueue in allQueues)
        {
            await RunAutoAssignment(supportQueue);
        }
    }

    /// <summary>
    /// Sends "SR_CHANGE" for each given request to the technician found by the external id techId.
    /// Everything is skipped when the technician is unknown or has muted support-request
    /// notifications, and a single request is skipped when its queue is not found.
    /// </summary>
    public async Task NotifyTechnician(Guid techId, IEnumerable<SupportRequest> supportRequests)
    {
        ArgumentNullException.ThrowIfNull(supportRequests, nameof(supportRequests));

        var techParticipant = await _participantService.GetByExternalId(techId.ToString());
        if (techParticipant == null)
        {
            return;
        }

        var userId = techParticipant.Id;

        var isPushNotificationsEnabled = await IsSRPushNotificationsEnabled(userId);
        if (!isPushNotificationsEnabled)
        {
            return;
        }

        foreach (var supportRequest in supportRequests)
        {
            var model = await _supportQueueService.GetSupportQueue(supportRequest.QueueId);
            if (model == null)
            {
                continue;
            }

            var requestChangedEvent = new SupportRequestChangedEvent()
            {
                Request = supportRequest,
                Notification = model.NotificationState,
                TimeoutSec = AutoAssignmentTimeoutSec,
            };
            await _connectionManager.SendEventToPeersAsyncByUserId("SR_CHANGE", [userId], requestChangedEvent);
        }
    }

    private async Task RunAutoAssignment(SupportQueue? queue)
    {
        // The sweep runs only when the queue exists, its NotificationState has the
        // SendByTechFinder bit set, and the "MellerexPresenceTech" toggle is on. The cast to the
        // flags enum lets HasFlag test that bit.
        var isMellerexPresenceTechEnabled = queue != null && ((SupportQueueNotificationState)queue.NotificationState).HasFlag(SupportQueueNotificationState.SendByTechFinder) && FeatureToggles.IsEnabled("MellerexPresenceTech");
        if (!isMellerexPresenceTechEnabled)
        {
            return;
        }

        // The eligible list is computed once and reused for every assignment in the loop below.
        var userIds = await ListTechnicianIdsWhoAreEligibleForQueueAutoAssignment(queue.Id);
        if (userIds == null || userIds.Count == 0)
        {
            return;
        }

        // Keeps asking the provider for the next assignable request; the loop ends only when the
        // provider returns null.
        while (true)
        {
            var assignedRequest = await _supportRequestDataProvider.TryAutoAssignNextAsync(queue.Id, userIds, CancellationToken.None);
            if (assignedRequest == null)
            {
                break;
            }

            _logger.LogDebug("RunAutoAssignment(): SR ID {Id} is assigned to technician {Technician}", assignedRequest.Id, assignedRequest.TechId);

            await OnAutoAssignmentSucceeded(assignedRequest, queue);

            TrackTechnicianTimeout(assignedRequest);
        }
    }

    private void TrackTechnicianTimeout(SupportRequestData assignedData)
    {
        // Requests without a technician get no timer, which is why CancelTimer can assume TechId
        // is set.
        if (assignedData.TechId == null)
        {
            return;
        }

        // Replaces any earlier timer for the same request; without this, the TryAdd below would
        // fail and the new token would go untracked.
        CancelTimer(assignedData.Id);

        var tokenSource = new CancellationTokenSource();
        var timeoutToken = tokenSource.Token;

        _autoAssignmentTimers.TryAdd(assignedData.Id, (assignedData, tokenSource));

        // GetOrAdd and the inner TryAdd share the lock CancelTimer uses, so an inner dictionary
        // cannot be removed between these two calls.
        lock (_technicianTimersLock)
        {
            var technicianTimeouts = _timersByTechnician.GetOrAdd(assignedData.TechId.Value, _ => new ConcurrentDictionary<int, SupportRequestData>());
            technicianTimeouts.TryAdd(assignedData.Id, assignedData);
        }

        // The delay is not awaited. When the token is cancelled, Task.Delay ends as canceled, yet
        // ContinueWith still runs the lambda, which is why the token is checked first.
        _ = Task
            .Delay(AutoAssignmentTimeoutSec * 1000, timeoutToken)
            .ContinueWith(async task =>
            {
                // A cancelled timer does nothing
                if (timeoutToken.IsCancellationRequested)
                {
                    return;
                }

                // The continuation is discarded, so exceptions would go unobserved without this
                // catch. If cancellation lands after the check, the CancelTimer call in
                // OnAutoAssignmentTimeout still lets only one handler proceed.
                try
                {
                    await OnAutoAssignmentTimeout(assignedData);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "OnAutoAssignmentTimeout failed for SR ID {Id}", assignedData.Id);
                }
            });
    }

    /// <summary>
    /// Notifies only the assigned technician, found by TechId as external id. Nothing is sent when
    /// no participant matches or notifications are muted; the queue's NotificationState and the
    /// timeout length travel in the event.
    /// </summary>
    private async Task OnAutoAssignmentSucceeded(SupportRequestData data, SupportQueue queue)
    {
        if (data?.TechId == null)
        {
            return;
        }

        var participant = await _participantService.GetByExternalId(data.TechId.ToString());
        if (participant == null)
        {
            return;
        }

        var isPushNotificationsEnabled = await IsSRPushNotificationsEnabled(participant.Id);
        if (!isPushNotificationsEnabled)
        {
            return;
        }

        var model = data.ToModel();
        var requestChangedEvent = new SupportRequestChangedEvent()
        {
            Request = model,
            Notification = queue.NotificationState,
            TimeoutSec = AutoAssignmentTimeoutSec,
        };

        await _connectionManager.SendEventToPeersAsyncByUserId("SR_CHANGE", [participant.Id], requestChangedEvent);
    }

    private async Task OnAutoAssignmentTimeout(SupportRequestData? data)
    {
        // True means this call removed the timer entry. False means another path, such as
        // CancelAutoAssignmentTimeout, technician unavailability or an earlier timeout, already
        // claimed it, so each timeout is acted on at most once.
        if (!CancelTimer(data.Id))
        {
            // Timer is already canceled, do not raise an event
            return;
        }

        _logger.LogDebug("OnAutoAssignmentTimeout: SR ID {Id}, technician {Technician}", data.Id, data.TechId);

        // The same gate as the sweep, re-read at timeout time; if the queue is gone or the flag or
        // toggle is off, the request is simply released.
        var supportQueue = await _supportQueueService.GetSupportQueue(data.QueueId);
        var isMellerexPresenceTechEnabled = supportQueue != null && ((SupportQueueNotificationState)supportQueue.NotificationState).HasFlag(SupportQueueNotificationState.SendByTechFinder) && FeatureToggles.IsEnabled("MellerexPresenceTech");

        if (!isMellerexPresenceTechEnabled)
        {
            await _supportRequestDataProvider.UnAutoAssignAsync(data.Id, CancellationToken.None);
        }
        else
        {
            var userIds = await ListTechnicianIdsWhoAreEligibleForQueueAutoAssignment(supportQueue.Id);
            // The provider gets a fresh eligible list, the timed-out technician and the assignment
            // time. It returns the request after re-assignment and, optionally, a user id to mark
            // away.
            var (reAssignmentData, techId) = await _supportRequestDataProvider.ReAutoAssignAsync(userIds, data.Id, data.TechId.Value, data.AutoAssignmentTime.Value, CancellationToken.None);
            if (techId != null)
            {
                _logger.LogDebug("OnAutoAssignmentTimeout: technician {Technician} ({TechId}) is set 'away'", data.TechId, techId.Value);

                // Publishes an Away presence state for the returned id through the messaging
                // service.
                var state = new PresenceData() { UserId = techId.Value, Status = PresenceStatus.Away };
                var presenceChangedEvent = new UserPresenceChangedEvent() { States = [state] };

                await _messagingService.PublishAsync(presenceChangedEvent);
            }

            if (reAssignmentData != null)
            {
                // Only data carrying an AutoAssignmentTime counts as a new assignment; it is
                // notified and timed, repeating the cycle with the next technician.
                if (reAssignmentData.AutoAssignmentTime.HasValue)
                {
                    _logger.LogDebug("OnAutoAssignmentTimeout: SR ID {Id} is assigned to another technician {Technician}", reAssignmentData.Id, reAssignmentData.TechId);

                    await OnAutoAssignmentSucceeded(reAssignmentData, supportQueue);

                    TrackTechnicianTimeout(reAssignmentData);
                }
            }
        }
    }

    /// <summary>
    /// Removes the request from both dictionaries and cancels its delay. It returns true only to
    /// the caller that removed the entry, and it drops a technician's inner dictionary once it is
    /// empty.
    /// </summary>
    private bool CancelTimer(int dataId)
    {
        if (_autoAssignmentTimers.TryRemove(dataId, out var info))
        {
            var techId = info.Request.TechId!.Value;
            info.TokenSource.Cancel();

            lock (_technicianTimersLock)
            {
                if (_timersByTechnician.TryGetValue(techId, out var technicianTimers))
                {
                    technicianTimers.TryRemove(dataId, out _);
                    if (technicianTimers.IsEmpty)
                    {
                        _timersByTechnician.TryRemove(techId, out _);
                    }
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null for a null input, an unknown participant, a non-User type, or an ExternalId
    /// that is not a Guid.
    /// </summary>
    private async Task<Guid?> GetTechnicianExternalId(Guid? userId)
    {
        if (!userId.HasValue)
        {
            return null;
        }

        var participant = (await _participantService.GetByIds([userId.Value])).FirstOrDefault();
        return participant is { Type: ParticipantType.User } && Guid.TryParse(participant.ExternalId, out var externalId)
            ? externalId
            : null;
    }

    /// <summary>
    /// Keeps users whose ExternalId parses as a Guid and who pass the "SupportRequest" access check
    /// and then the queue check, short-circuiting in that order. Users are checked one at a time,
    /// and the result is empty rather than null when nobody qualifies.
    /// </summary>
    private async Task<List<Guid>> ListTechnicianIdsWhoAreEligibleForQueueAutoAssignment(int queueId)
    {
        var allUsers = await _participantService.GetAllUsers(CancellationToken.None);
        var result = new List<Guid>();

        foreach (var user in allUsers)
        {
            if (Guid.TryParse(user.ExternalId, out var userId) &&
                await hasSRAccess(user) &&
                await hasQueueAccess(user, queueId))
            {
                result.Add(userId);
            }
        }

        return result;
    }

    private async Task<bool> hasQueueAccess(MellerexParticipant? mellerexParticipant, int queueId)
    {
        // Non-User participants are denied; users are mapped to a CommonUserEntity for the
        // access-control call.
        if (mellerexParticipant is { Type: ParticipantType.User })
        {
            var user = new CommonUserEntity
            {
                Type = mellerexParticipant.Type,
                UserId = mellerexParticipant.Id,
                UserName = mellerexParticipant.DisplayName,
                ExternalId = mellerexParticipant.ExternalId
            };
            return await _accessControlService.CheckSupportQueueAccess(user, queueId);
        }

        return false;
    }

    private async Task<bool> hasSRAccess(MellerexParticipant? mellerexParticipant)
    {
        // The same mapping as hasQueueAccess, checked against the "SupportRequest" resource.
        if (mellerexParticipant is { Type: ParticipantType.User })
        {
            var user = new CommonUserEntity
            {
                Type = mellerexParticipant.Type,
                UserId = mellerexParticipant.Id,
                UserName = mellerexParticipant.DisplayName,
                ExternalId = mellerexParticipant.ExternalId
            };
            var result = await _accessControlService.CheckAccess(user, "SupportRequest");
            return result.HasAccess;
        }

        return false;
    }

    private async Task<bool> IsSRPushNotificationsEnabled(Guid user)
    {
        // Accessing Value creates the service on first use.
        if (_participantPreferenceService.Value is not null)
        {
            var userPreferences = await _participantPreferenceService.Value.GetCachedUserPreferences(user);
            // Only an explicit MuteSupportRequestNotifications of true disables notifications;
            // missing preferences or a null flag count as enabled.
            return userPreferences?.MuteSupportRequestNotifications != true;
        }
        else
        {
            // service is not available, notifications stay enabled
            return true;
        }
    }
}
