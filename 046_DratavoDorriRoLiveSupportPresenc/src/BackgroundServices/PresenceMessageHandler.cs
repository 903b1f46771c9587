/*
 * A hosted background service that connects presence requests from the internal message service to
 * the presence service and answers each one on the connection it came from. ExecuteAsync only sets
 * up reactive subscriptions; all the work happens later in their callbacks. Each of the four
 * request streams first goes through Authorize, keyed on the message's connection, with
 * ProcessUnauthorized as the rejection callback. Accepted messages go to their handler inside
 * ExecuteSafeAsync, which passes any exception to HandleError. A separate stream of departing
 * users removes that connection's presence subscriptions.
 */
using System.Reactive.Linq;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Utils;
using TaskHelper = Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils;

namespace Dratavo.DorriRo.LiveSupport.PresenceService.Host.Common.BackgroundServices;

public class PresenceMessageHandler : BackgroundService
{
    private ILogger<PresenceMessageHandler> _logger;
    private IInternalMessagesService _internalMessagesService;
    private IConnectionManager _connectionManager;
    private IPresenceService _presenceService;

    public PresenceMessageHandler(ILogger<PresenceMessageHandler> logger,
        IInternalMessagesService internalMessagesService, IConnectionManager connectionManager,
        IPresenceService presenceService)
    {
        _logger = logger;
        _internalMessagesService = internalMessagesService;
        _connectionManager = connectionManager;
        _presenceService = presenceService;
    }

    /// <summary>
    /// Returns a completed task as soon as the subscriptions exist. The Rx subscriptions keep
    /// handling messages after this method has returned.
    /// </summary>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        SubscribeIncomingRequest();

        return Task.CompletedTask;
    }

    private void SubscribeIncomingRequest()
    {
        _internalMessagesService.On<PresenceGetStatesRequest>()
            .Authorize(message => message.Connection, ProcessUnauthorized)
            .SubscribeAsyncConcurrent(
                a => TaskHelper.SafeOperation.ExecuteSafeAsync(a, ProcessGetUsersStatesRequest, (a, exception) => HandleError(a, exception)));

        _internalMessagesService.On<PresenceSetStatusRequest>()
            .Authorize(message => message.Connection, ProcessUnauthorized)
            .SubscribeAsyncConcurrent(
                a => TaskHelper.SafeOperation.ExecuteSafeAsync(a, ProcessSetUsersStateRequest, (a, exception) => HandleError(a, exception)));

        _internalMessagesService.On<PresenceSubscribeRequest>()
            .Authorize(message => message.Connection, ProcessUnauthorized)
            .SubscribeAsyncConcurrent(
                a => TaskHelper.SafeOperation.ExecuteSafeAsync(a, ProcessSubscribeRequest, (a, exception) => HandleError(a, exception)));

        _internalMessagesService.On<PresenceUnsubscribeRequest>()
            .Authorize(message => message.Connection, ProcessUnauthorized)
            .SubscribeAsyncConcurrent(
                a => TaskHelper.SafeOperation.ExecuteSafeAsync(a, ProcessUnsubscribeRequest, (a, exception) => HandleError(a, exception)));

        // Only events with a non-null entity and a non-null UserId get through. No error callback
        // is given because there is no request to reply to.
        _connectionManager.UserLeft.Where(entity => entity?.UserId != null)
            .SubscribeAsyncConcurrent(entity =>
                TaskHelper.SafeOperation.ExecuteSafeAsync(() => ProcessConnectionLeft(entity), null));
    }

    private async Task ProcessGetUsersStatesRequest(ConnectionMessage<PresenceGetStatesRequest> request)
    {
        // Whatever states the service returns for the requested Pids go back wrapped in
        // PresenceStates as the reply body.
        IEnumerable<PresenceData> states = await _presenceService.GetUsersStates(request.Message.Body.Pids);

        var presenceStates = new PresenceStates() { States = states };

        await request.Connection.Reply(request.Message, presenceStates);
    }

    private async Task ProcessSetUsersStateRequest(ConnectionMessage<PresenceSetStatusRequest> request)
    {
        // A connection can pass authorization but still have no UserId. Such a caller gets a 400,
        // because a status must belong to a user.
        Guid? userId = request.Connection.UserId;
        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }

        PresenceStatus? status = request.Message.Body.Status;
        // The None status is refused with a 400 before anything is stored.
        if (status == PresenceStatus.None)
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }

        await _presenceService.SetStatus(userId.Value, status);

        // A successful set is acknowledged by replying to the original message with no payload.
        await request.Connection.Reply(request.Message.OriginalMessage);
    }

    private async Task ProcessSubscribeRequest(ConnectionMessage<PresenceSubscribeRequest> request)
    {
        Guid connectionId = request.Connection.ConnectionId;

        IEnumerable<Guid> pids = request.Message.Body.Pids;
        bool reset = request.Message.Body.Reset;

        // The subscription is keyed by connection, not by user. The states returned for the pids
        // are sent back at once, so the caller starts from the current values.
        IEnumerable<PresenceData> states = await _presenceService.Subscribe(connectionId, pids, reset);

        var presenceStates = new PresenceStates() { States = states };

        await request.Connection.Reply(request.Message, presenceStates);
    }

    private async Task ProcessUnsubscribeRequest(ConnectionMessage<PresenceUnsubscribeRequest> request)
    {
        Guid connectionId = request.Connection.ConnectionId;

        IEnumerable<Guid> pids = request.Message.Body.Pids;
        _presenceService.Unsubscribe(connectionId, pids);

        // Sends an empty acknowledgement, as in the set-status handler.
        await request.Connection.Reply(request.Message.OriginalMessage);
    }

    private Task ProcessConnectionLeft(ConnectionLeftEntity entity)
    {
        Guid connectionId = entity.ConnectionId;

        // Subscriptions are removed by connection id only, so other connections of the same user
        // keep theirs.
        _presenceService.RemoveSubscription(connectionId);

        return Task.CompletedTask;
    }

    private async Task ProcessUnauthorized<T>(ConnectionMessage<T> message) where T : RequestBody
    {
        // Turns a rejection into an UnauthorizedAccessException so that HandleError chooses the
        // unauthorized reply instead of a 500.
        await HandleError(message, new UnauthorizedAccessException());
    }

    private async Task HandleError<T>(ConnectionMessage<T> request, Exception exception) where T : RequestBody
    {
        // Every failure is logged before the reply, whether it came from the authorization gate or
        // from a handler.
        _logger.LogError("Error on {ClassName}: {Exception}", nameof(PresenceMessageHandler), exception);
        if (exception is UnauthorizedAccessException)
        {
            await request.Connection.ReplyUnauthorized(request.Message);
            return;
        }
        
        // Any exception other than UnauthorizedAccessException is reported to the caller as a
        // generic 500 error.
        await request.Connection.ReplyError(request.Message, 500);
    }
}
