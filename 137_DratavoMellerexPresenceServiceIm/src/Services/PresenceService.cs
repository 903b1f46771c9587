/*
 * Coordinates user presence for the signaling side. The state setters write through the data
 * provider, and whenever the provider reports a changed status they publish a cross-instance
 * UserPresenceChangedEvent. HandleStatesChanged takes a batch of states and pushes a PR_CHANGE
 * event to the local connections that the subscription manager lists as watching each user. Going
 * offline is deferred for five seconds, tracked by a per-user CancellationTokenSource, so a later
 * call for the same user can abort it. Subscribe and Unsubscribe edit per-connection watch lists
 * and return current states for the requested users.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Presence;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using System.Collections.Concurrent;

namespace Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Services;

public class PresenceService : IPresenceService
{
    private ILogger<PresenceService> _logger;
    private IConnectionManager _connectionManager;
    private IMessagingService _messagingService;
    private IPresenceSubscriptionManager _subscriptionManager;
    private IPresenceDataProvider _presenceDataProvider;

    private const int OfflineDelayMilliseconds = 5000;
    /// <summary>
    /// Maps a user id to the token source of that user's pending delayed offline write.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _pendingOfflineOperations;

    public PresenceService(
        ILogger<PresenceService> logger,
        IConnectionManager connectionManager,
        IMessagingService messagingService,
        IPresenceSubscriptionManager subscriptionManager,
        IPresenceDataProvider presenceDataProvider)
    {
        this._logger = logger;
        this._connectionManager = connectionManager;
        this._messagingService = messagingService;
        this._subscriptionManager = subscriptionManager;
        this._presenceDataProvider = presenceDataProvider;

        this._pendingOfflineOperations = new ConcurrentDictionary<Guid, CancellationTokenSource>();
    }

    public async Task<IEnumerable<PresenceData>> GetUsersStates(IEnumerable<Guid> userIds)
    {
        var states = await this._presenceDataProvider.GetUsersStatesAsync(userIds, default);

        return states;
    }

    public async Task SetOnlineState(Guid userId, bool state)
    {
        // If a delayed offline operation is pending, cancel it
        if (this._pendingOfflineOperations.TryGetValue(userId, out var existingCts))
        {
            // Any new call for the user, online or offline, cancels the waiting call. The
            // cancelled call's Task.Delay throws, and it returns without writing. Two offline
            // calls in a row therefore restart the five-second wait.
            existingCts.Cancel();
            this._pendingOfflineOperations.TryRemove(userId, out _);
        }

        // If online, update immediately
        if (!state)
        {
            // If offline, wait 5 seconds before marking as offline
            var cts = new CancellationTokenSource();
            // The indexer overwrites any entry, making this call the only pending one for the
            // user.
            this._pendingOfflineOperations[userId] = cts;

            try
            {
                await Task.Delay(OfflineDelayMilliseconds, cts.Token);
            }
            catch (TaskCanceledException)
            {
                // Removing by key and value deletes the entry only if it still holds this call's
                // token source. A newer call's source, stored in the meantime, is left in place.
                this._pendingOfflineOperations.TryRemove(new KeyValuePair<Guid, CancellationTokenSource>(userId, cts));
                return;
            }

            this._pendingOfflineOperations.TryRemove(new KeyValuePair<Guid, CancellationTokenSource>(userId, cts));
        }

        // Online calls reach this point at once. Offline calls reach it only after the uncancelled
        // delay.
        var status = await this._presenceDataProvider.UpdateSignalingStateAsync(userId, state, default);

        if (status.HasValue)
        {
            await EmitUserPresenceNotification(userId, status.Value);
        }
    }

    public async Task SetCallState(Guid userId, bool state)
    {
        var status = await this._presenceDataProvider.UpdateCallStateAsync(userId, state, default);

        if (status.HasValue)
        {
            await EmitUserPresenceNotification(userId, status.Value);
        }
    }

    public async Task SetStatus(Guid userId, PresenceStatus? status)
    {
        // NA is ignored without touching storage. A null status still reaches the provider, which
        // then omits @Status.
        if (status is PresenceStatus.NA)
        {
            return;
        }

        var updatedStatus = await this._presenceDataProvider.UpdateStatusAsync(userId, status, default);

        if (updatedStatus.HasValue)
        {
            await EmitUserPresenceNotification(userId, updatedStatus.Value);
        }
    }

    public async Task<IEnumerable<PresenceData>> Subscribe(Guid cid, IEnumerable<Guid> pids, bool reset)
    {
        if (reset)
        {
            // With reset the connection's list is replaced by pids; otherwise pids are merged into
            // it. Either way only the states of the users in pids are returned.
            this._subscriptionManager.SetList(cid, pids);
        }
        else
        {
            this._subscriptionManager.AddToList(cid, pids);
        }

        return await GetUsersStates(pids);
    }

    public void Unsubscribe(Guid cid, IEnumerable<Guid>? pids)
    {
        // A null list clears every subscription but keeps the connection's entry.
        // RemoveSubscription deletes the entry as well.
        if (pids is null)
        {
            this._subscriptionManager.ClearList(cid);
            return;
        }

        this._subscriptionManager.RemoveFromList(cid, pids);
    }

    public void RemoveSubscription(Guid cid)
    {
        this._subscriptionManager.DeleteList(cid);
    }

    public async Task HandleStatesChanged(IEnumerable<PresenceData> states)
    {
        // The method group binds to the PresenceData overload. Each notification catches its own
        // exceptions, so one failed send does not fault the others.
        await Task.WhenAll(states.Select(EmitUserPresenceNotification));
    }

    /// <summary>
    /// Only publishes the event; local connections are notified by the PresenceData overload when
    /// HandleStatesChanged runs.
    /// </summary>
    private async Task EmitUserPresenceNotification(Guid userId, PresenceStatus status)
    {
        this._logger.LogDebug(
            "Emitting presence notification for user {UserId}",
            userId
        );

        // Build the presence data for this user
        var userPresenceData = new PresenceData
        {
            UserId = userId,
            Status = status
        };

        // Publish a cross-instance event so other signaling instances can react
        var pubEvent = new UserPresenceChangedEvent
        {
            States = [userPresenceData]
        };

        await this._messagingService.PublishAsync(pubEvent);
    }

    private async Task EmitUserPresenceNotification(PresenceData userPresenceData)
    {
        try
        {
            // Null means no local connection watches this user, so nothing is sent.
            var subConnections = this._subscriptionManager.GetSubscribedConnections(userPresenceData.UserId);

            if (subConnections is null)
            {
                return;
            }

            var message = new PresenceStates
            {
                States = [userPresenceData]
            };

            // Send the change event to the subscribed local connections
            await this._connectionManager.SendEventToLocalPeersByConnectionIdAsync(
                "PR_CHANGE",
                subConnections,
                message
            );
        }
        catch (Exception Ex)
        {
            this._logger.LogError(
                "Error sending presence notification: {Ex}",
                Ex
            );
        }
    }
}
