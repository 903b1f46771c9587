using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using ISupportRequestDataProvider = Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces.ISupportRequestDataProvider;
using SupportRequestChangedEvent = Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest.SupportRequestChangedEvent;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Services;

public class SupportRequestAutoAssignmentService(
    ILogger<SupportRequestAutoAssignmentService> logger,
    ISupportRequestDataProvider supportRequestDataProvider,
    ISupportQueueService supportQueueService,
    IMessagingService messagingService,
    IParticipantService participantService,
    Lazy<IParticipantPreferenceService> participantPreferenceService,
    IAccessControlService accessControlService,
    IConnectionManager connectionManager) : Interfaces.ISupportRequestAutoAssignmentService
{
    private const int TimeoutSec = 15;

    /// <summary>
    /// Pending timeouts keyed by SR ID. An entry exists only while its timer is still live.
    /// </summary>
    private readonly ConcurrentDictionary<int, (SupportRequestData Data, CancellationTokenSource Cts)>
        _timeoutTasks = new();

    /// <summary>
    /// Reverse index from technician ID to that technician's pending SRs, kept in step with
    /// _timeoutTasks by CancelTimerAndUpdateCollections.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<int, SupportRequestData>> _techIdToTasks = new();

    /// <summary>
    /// Taken while a technician's entry of _techIdToTasks is filled or emptied and removed, so an
    /// SR is never added to an entry that is being dropped.
    /// </summary>
    private readonly object _techIdToTasksLock = new();

    // 0 - false
    // 1 - true
    private int _gotAutoAssignmentEvents;

    public async Task HandleAutoAssignmentRequest(SupportRequest supportRequest)
    {
        // [IMPORTANT] support request MUST be in NOT_ASSIGNED state. 
        // It's caller's responsibility to ensure.
        ArgumentNullException.ThrowIfNull(supportRequest);

        var queue = await supportQueueService.GetSupportQueue(supportRequest.QueueId);

        if (queue is null)
        {
            return;
        }

        var technicianIds = await GetGetAllEligibleTechniciansInQueue(queue.Id);

        if (technicianIds is null || technicianIds.Count == 0)
        {
            return;
        }

        // The data provider picks the technician from the list. A null result means the SR was not
        // assigned and no timer is started.
        var data = await supportRequestDataProvider
            .AutoAssignAsync(technicianIds, supportRequest.Id, CancellationToken.None);

        if (data is null)
        {
            return;
        }

        await NotifyTechnician(queue, data);
        // The timer is created after the notification is sent, so the 15 s window starts once the
        // technician has been told.
        CreateAutoAssignmentTimer(data);
    }

    public void CancelAutoAssignmentTimeout(SupportRequest supportRequest)
    {
        ArgumentNullException.ThrowIfNull(supportRequest);

        // A New (not yet accepted) SR is left alone, so its pending timeout can still fire and re-assign it.
        // Any other status means the SR was picked up or closed, and the timer is stopped.
        if (supportRequest.Status == SupportRequestStatus.New)
        {
            return;
        }

        CancelTimerAndUpdateCollections(supportRequest.Id);
    }

    public async Task OnQueueChangedEvent(int queueId)
    {
        var queue = await supportQueueService.GetSupportQueue(queueId);
        await RunAutoAssignmentToQueue(queue);
    }

    public void OnTechnicianAvailable()
    {
        // Only raises a flag. The actual assignment happens when something polls
        // GotAutoAssignmentEvents and then runs RunAutoAssignment.
        _gotAutoAssignmentEvents = 1;
    }

    public async Task OnTechnicianUnavailable(Guid userId)
    {
        var technicianId = await GetTechnicianIdByUserId(userId);

        if (technicianId is null)
        {
            return;
        }

        logger.LogDebug("OnTechnicianUnavailable: technician {Technician} ({UserId})", technicianId, userId);

        // Takes every pending SR of this technician at once. ReAutoAssignSr then removes each one
        // from _timeoutTasks, so their delay timers become no-ops when they fire.
        if (_techIdToTasks.TryRemove(technicianId.Value, out var taskDictionary))
        {
            foreach (var kvp in taskDictionary)
            {
                var idToTaskValue = kvp.Value;
                await ReAutoAssignSr(idToTaskValue);
            }
        }
    }

    public bool GotAutoAssignmentEvents()
    {
        // Reads and resets the flag in one step, so each burst of OnTechnicianAvailable calls is
        // reported once. Two concurrent callers cannot both see true for the same set.
        return Interlocked.Exchange(ref _gotAutoAssignmentEvents, 0) != 0;
    }

    public async Task RunAutoAssignment()
    {
        var queues = await supportQueueService.GetAllSupportQueues();

        if (!(queues?.Count > 0))
        {
            return;
        }

        foreach (var queue in queues)
        {
            await RunAutoAssignmentToQueue(queue);
        }
    }

    public async Task NotifyTechnician(Guid techId, IEnumerable<SupportRequest> supportRequests)
    {
        ArgumentNullException.ThrowIfNull(supportRequests);

        var techParticipant = await participantService.GetByExternalId(techId.ToString());

        if (techParticipant is null)
        {
            return;
        }

        var techUserId = techParticipant.Id;

        // Technicians who muted support request notifications get no SR_CHANGE events.
        if (!await CanHandleTechNotification(techUserId))
        {
            return;
        }

        foreach (var sr in supportRequests)
        {
            var queue = await supportQueueService.GetSupportQueue(sr.QueueId);

            if (queue is null)
            {
                continue;
            }

            var request = new SupportRequestChangedEvent
            {
                Request = sr,
                Notification = queue.NotificationState,
                TimeoutSec = TimeoutSec
            };

            await connectionManager.SendEventToPeersAsyncByUserId("SR_CHANGE",
                [techUserId], request);
        }
    }

    private async Task RunAutoAssignmentToQueue(SupportQueue? queue)
    {
        // Queues without Ringing, or with the feature toggle off, are never auto-assigned. A null
        // queue is skipped the same way.
        if (queue?.NotificationState.HasFlag(SupportQueueNotificationState.Ringing) is not true ||
            !FeatureToggles.IsEnabled("MellerexPresenceTech"))
        {
            return;
        }

        var techIds = await GetGetAllEligibleTechniciansInQueue(queue.Id);

        if (techIds is null || techIds.Count == 0)
        {
            return;
        }

        // Keeps assigning the queue's next SR until the data provider returns null. Each pass
        // takes one SR and starts its own timeout.
        while (true)
        {
            SupportRequestData data = await supportRequestDataProvider
                .TryAutoAssignNextAsync(queue.Id, techIds, CancellationToken.None);

            if (data is not null)
            {
                logger.LogDebug("RunAutoAssignment(): SR ID {Id} is assigned to technician {Technician}",
                    data.Id, data.TechId);

                await NotifyTechnician(queue, data);
                CreateAutoAssignmentTimer(data);
            }
            else
            {
                // We cannot assign this queue's support requests to available technicians.
                // Maybe some complicating filters, so no one fit this SR.
                // No need to try again until something changed that triggers this function call again.
                break;
            }
        }
    }

    /// <summary>
    /// This method creates a timer that re-runs auto assignment for the SR if the timer is not cancelled
    /// within the timeout, and registers this timer in the internal collections.
    /// </summary>
    /// <param name="data"></param>
    private void CreateAutoAssignmentTimer(SupportRequestData data)
    {
        // Without a technician there is nobody to wait for, so no timeout is started.
        if (data.TechId is null)
        {
            return;
        }

        // Cancel old timer if exist
        CancelTimerAndUpdateCollections(data.Id);

        var cts = new CancellationTokenSource();
        var ct = cts.Token;

        _timeoutTasks.TryAdd(data.Id, (data, cts));

        lock (_techIdToTasksLock)
        {
            var taskCollection = _techIdToTasks.GetOrAdd(data.TechId.Value, _ => new ConcurrentDictionary<int, SupportRequestData>());
            _ = taskCollection.TryAdd(data.Id, data);
        }

        // Fires ReAutoAssignSr when the delay ends.
        // ContinueWith runs on cancellation too, so the token is checked there and a cancelled
        // timer does nothing. A 15 s timeout gives 15000 ms.
        _ = Task.Delay(TimeoutSec * 1000, ct)
            .ContinueWith(async task =>
            {
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    await ReAutoAssignSr(data);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "OnAutoAssignmentTimeout failed for SR ID {Id}", data.Id);
                }
            });
    }

    /// <summary>
    /// This is the callback function that will be called when A/A timer reaches the limit
    /// or the technician becomes unavailable.
    /// If the timer has already been cancelled somewhere else, simply return.
    /// Otherwise, it means that the technician has not accepted this SR,
    /// so the technician may be set to "away" status
    /// and we try to re-auto-assign this SR (and notify the new technician if re-assignment succeeds)
    /// </summary>
    /// <param name="data"></param>
    private async Task ReAutoAssignSr(SupportRequestData data)
    {
        // Only the first caller to remove the SR from _timeoutTasks does any work. A timer that
        // fires after acceptance, or after OnTechnicianUnavailable already handled the SR, finds
        // nothing here and returns.
        if (CancelTimerAndUpdateCollections(data.Id))
        {
            logger.LogDebug("OnAutoAssignmentTimeout: SR ID {Id}, technician {Technician}", data.Id, data.TechId);

            var queue = await supportQueueService.GetSupportQueue(data.QueueId);

            // Rings only when the queue has the Ringing flag and the feature toggle is on, the
            // same condition RunAutoAssignmentToQueue uses. Otherwise the SR is only unassigned
            // and nobody is notified.
            if (queue?.NotificationState.HasFlag(SupportQueueNotificationState.Ringing) is not true ||
                !FeatureToggles.IsEnabled("MellerexPresenceTech"))
            {
                // We don't notify tech of new SR. Just unassign him from this SR.
                await supportRequestDataProvider.UnAutoAssignAsync(data.Id, CancellationToken.None);
                return;
            }

            var techIdsInQueue = await GetGetAllEligibleTechniciansInQueue(queue.Id);

            (SupportRequestData? newData, Guid? changedTechId) =
                await supportRequestDataProvider.ReAutoAssignAsync(techIdsInQueue, data.Id, data.TechId!.Value,
                    data.AutoAssignmentTime!.Value, CancellationToken.None);

            if (changedTechId is not null)
            {
                logger.LogDebug("OnAutoAssignmentTimeout: technician {Technician} ({TechId}) is set 'away'",
                    data.TechId, changedTechId.Value);

                var state = new PresenceData
                {
                    UserId = changedTechId.Value,
                    Status = PresenceStatus.Away
                };

                var userStateEvent = new UserPresenceChangedEvent
                {
                    States = [state]
                };

                await messagingService.PublishAsync(userStateEvent);
            }

            // Notifies and restarts the timer only when the SR actually went to a new
            // auto-assignment. Otherwise it is left as the data provider returned it.
            if (newData is not null && newData.AutoAssignmentTime is not null)
            {
                logger.LogDebug(
                    "OnAutoAssignmentTimeout: SR ID {Id} is assigned to another technician {Technician}",
                    newData.Id, newData.TechId);

                await NotifyTechnician(queue, newData);
                CreateAutoAssignmentTimer(newData);
            }
        }
    }

    /// <summary>
    /// A helper function to try cancelling timer and update internal collections.
    /// </summary>
    /// <param name="id">SR ID</param>
    /// <returns>If we correctly cancel and update  the collections. Otherwise this timer has been cancelled somewhere else</returns>
    private bool CancelTimerAndUpdateCollections(int id)
    {
        if (_timeoutTasks.TryRemove(id, out var valueTuple))
        {
            // Entries are only added by CreateAutoAssignmentTimer after its TechId null check, so
            // TechId is set here.
            var techId = valueTuple.Data.TechId!.Value;

            // if this task is not cancelled, it means we need to re-run auto assignment
            // If the task is canceled, it means work request is removed or confirmed or declined by the
            // technician so technician is still ok (we leave this to socket signal to set a technician away) 
            // OK to cancel a cancelled task, so wo don't care if cancel call changes anything
            valueTuple.Cts.Cancel();

            lock (_techIdToTasksLock)
            {
                if (_techIdToTasks.TryGetValue(techId, out var taskCollection))
                {
                    _ = taskCollection.TryRemove(id, out _);

                    //Just want to keep it clean from bad records (generaly it will take effect when service crashes - we won't have memory leak)
                    if (taskCollection.IsEmpty)
                    {
                        _ = _techIdToTasks.TryRemove(techId, out _);
                    }
                }
            }

            return true;
        }

        return false;
    }

    private async Task<Guid?> GetTechnicianIdByUserId(Guid? userId)
    {
        if (userId is null)
        {
            return null;
        }

        var mellerexParticipants = await participantService.GetByIds([userId.Value]);

        var technician = mellerexParticipants.FirstOrDefault();
        Guid? technicianId;
        // Only a User participant whose ExternalId parses as a GUID maps to a technician ID. Anything
        // else gives null and the event is ignored.
        if (technician is not null && technician.Type == ParticipantType.User &&
            Guid.TryParse(technician.ExternalId, out var externalId))
        {
            technicianId = externalId;
        }
        else
        {
            technicianId = null;
        }

        return technicianId;
    }

    /// <summary>
    /// Technician must not have the 'Notification Mute On' = true setting on.
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    private async Task<bool> CanHandleTechNotification(Guid userId)
    {
        // Without a preference service nobody is treated as muted.
        if (participantPreferenceService.Value == null)
            return true;

        var preference = await participantPreferenceService.Value.GetCachedUserPreferences(userId);
        // A missing preference counts as not muted.
        return !(preference?.MuteSupportRequestNotifications == true);
    }

    private async Task<List<Guid>?> GetGetAllEligibleTechniciansInQueue(int queueId)
    {
        var participants = await participantService.GetAllUsers();
        var candidates = new List<Guid>();
        // A participant is eligible only with a GUID ExternalId, the SupportRequest permission and
        // access to this queue. The result is empty rather than null when nobody qualifies.
        foreach (var participant in participants)
        {
            if (!Guid.TryParse(participant.ExternalId, out var technicianId))
                continue;

            if (!await CheckAccess(participant))
                continue;

            if (!await CheckSupportQueueAccess(participant, queueId))
                continue;

            candidates.Add(technicianId);
        }

        return candidates;
    }

    private async Task<bool> CheckAccess(MellerexParticipant mellerexParticipant)
    {
        if (mellerexParticipant is not { Type: ParticipantType.User })
        {
            return false;
        }

        var userEntity = new CommonUserEntity
        {
            Type = mellerexParticipant.Type,
            UserId = mellerexParticipant.Id,
            UserName = mellerexParticipant.DisplayName,
            ExternalId = mellerexParticipant.ExternalId
        };
        var isTechTechnician = await accessControlService.CheckAccess(userEntity, "SupportRequest");
        return isTechTechnician.HasAccess;
    }
    
    private async Task<bool> CheckSupportQueueAccess(MellerexParticipant mellerexParticipant, int queueId)
    {
        if (mellerexParticipant is not { Type: ParticipantType.User })
        {
            return false;
        }

        var userEntity = new CommonUserEntity
        {
            Type = mellerexParticipant.Type,
            UserId = mellerexParticipant.Id,
            UserName = mellerexParticipant.DisplayName,
            ExternalId = mellerexParticipant.ExternalId
        };
        
        var hasAccess = await accessControlService.CheckSupportQueueAccess(userEntity, queueId);
        
        return hasAccess;
    }
    
    private async Task NotifyTechnician(SupportQueue? queue, SupportRequestData data)
    {
        if (data?.TechId is null)
        {
            return;
        }

        var techParticipant = await participantService.GetByExternalId(data.TechId.ToString());

        if (techParticipant is null)
        {
            return;
        }

        var techUserId = techParticipant.Id;

        if (!await CanHandleTechNotification(techUserId))
        {
            return;
        }

        var supportRequest = data.ToModel();

        var request = new SupportRequestChangedEvent
        {
            Request = supportRequest,
            Notification = queue.NotificationState,
            TimeoutSec = TimeoutSec
        };

        await connectionManager.SendEventToPeersAsyncByUserId("SR_CHANGE",
            [techUserId], request);
    }
}
