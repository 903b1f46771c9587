/*
 * Connects presence requests from the internal message bus to the presence service and replies on
 * the sender's connection. On start it sets up one pipeline per request type. Each pipeline runs
 * Authorize with the message's connection, handles messages concurrently, and sends any thrown
 * exception to a shared handler that logs it and replies with an unauthorized reply or a 500
 * error. A separate subscription to departing users drops the presence subscriptions of each
 * closed connection. ExecuteAsync returns at once and never uses its stopping token, so the
 * subscriptions outlive that call.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.PresenceService.Implementation.Interfaces;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Model.Presence;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Presence;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.SignalingService.Common.Utils;
using System.Reactive.Linq;

namespace Dratavo.Mellerex.PresenceService.Host.Common.BackgroundServices;

public class PresenceMessageHandler : BackgroundService
{
    private readonly ILogger<PresenceMessageHandler> _logger;
    private readonly IInternalMessagesService _internalMessagesService;
    private readonly IConnectionManager _connectionManager;
    private readonly IPresenceService _presenceService;

    public PresenceMessageHandler(ILogger<PresenceMessageHandler> logger,
        IInternalMessagesService internalMessagesService, IConnectionManager connectionManager, IPresenceService presenceService)
    {
        _logger = logger;
        _internalMessagesService = internalMessagesService;
        _connectionManager = connectionManager;
        _presenceService = presenceService;
    }

    /// <summary>
    /// Completes as soon as the subscriptions are wired; all further work runs in the subscription
    /// callbacks, not in this method.
    /// </summary>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        SubscribeMessages();
        return Task.CompletedTask;
    }

    private void SubscribeMessages()
    {
        // Authorize gets the message's connection and HandleUnauthorized, so a rejected request
        // still gets an answer instead of being silently dropped.
        _internalMessagesService.On<PresenceGetStatesRequest>()
            .Authorize(message => message.Connection, HandleUnauthorized)
            .SubscribeAsyncConcurrent(async request =>
                await request.ExecuteSafeAsync(HandlePresenceGetStatesRequest, HandleException));

        _internalMessagesService.On<PresenceSetStatusRequest>()
            .Authorize(message => message.Connection, HandleUnauthorized)
            .SubscribeAsyncConcurrent(async request =>
                await request.ExecuteSafeAsync(HandlePresenceSetStatusRequest, HandleException));

        _internalMessagesService.On<PresenceSubscribeRequest>()
            .Authorize(message => message.Connection, HandleUnauthorized)
            .SubscribeAsyncConcurrent(async request =>
                await request.ExecuteSafeAsync(HandlePresenceSubscribeRequest, HandleException));

        _internalMessagesService.On<PresenceUnsubscribeRequest>()
            .Authorize(message => message.Connection, HandleUnauthorized)
            .SubscribeAsyncConcurrent(async request =>
                await request.ExecuteSafeAsync(HandlePresenceUnsubscribeRequest, HandleException));

        // The Where filter passes a departure only when both the entity and its UserId are
        // non-null. Failures here go through SafeOperation and send no reply, because there is no
        // request to answer.
        _connectionManager.UserLeft.Where(entity => entity?.UserId != null).SubscribeAsyncConcurrent(async entity =>
            await SafeOperation.ExecuteSafeAsync(() => HandleConnectionLeft(entity)));
    }

    private async Task HandlePresenceGetStatesRequest(ConnectionMessage<PresenceGetStatesRequest> request)
    {
        // The response carries whatever states the service returns for the requested Pids, wrapped
        // in PresenceStates.
        var states = await _presenceService.GetUsersStates(request.Message.Body.Pids);
        var response = new PresenceStates
        {
            States = states
        };
        await request.Connection.Reply(request.Message, response);
    }

    private async Task HandlePresenceSetStatusRequest(ConnectionMessage<PresenceSetStatusRequest> request)
    {
        var userId = request.Connection.UserId;
        // Status is stored per user, so a connection without a UserId is answered with 400 and
        // nothing is stored.
        if (userId == null)
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }

        var status = request.Message.Body.Status;
        // A request to set Disconnected is refused with 400, so this handler never stores that
        // status.
        if (status == PresenceStatus.Disconnected)
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }

        await _presenceService.SetStatus(userId.Value, status);

        // The plain reply to the original message is sent only after SetStatus has completed, so
        // it acknowledges a stored status.
        await request.Connection.Reply(request.Message.OriginalMessage);
    }

    private async Task HandlePresenceSubscribeRequest(ConnectionMessage<PresenceSubscribeRequest> request)
    {
        var connectionId = request.Connection.ConnectionId;
        var pids = request.Message.Body.Pids;
        var isReset = request.Message.Body.Reset;
        // Subscriptions are keyed by connection id, not user id, so two connections of one user
        // hold separate sets. The states returned here go back as an initial snapshot.
        var states = await _presenceService.Subscribe(connectionId, pids, isReset);
        var response = new PresenceStates
        {
            States = states
        };
        await request.Connection.Reply(request.Message, response);
    }

    private async Task HandlePresenceUnsubscribeRequest(ConnectionMessage<PresenceUnsubscribeRequest> request)
    {
        var connectionId = request.Connection.ConnectionId;
        var pids = request.Message.Body.Pids;
        // Unsubscribe is not awaited, and the acknowledgement follows as soon as it returns.
        _presenceService.Unsubscribe(connectionId, pids);
        await request.Connection.Reply(request.Message.OriginalMessage);
    }

    private Task HandleConnectionLeft(SignalingService.Common.Model.ConnectionLeftEntity entity)
    {
        var connectionId = entity.ConnectionId;
        // Removal uses the same connection id that Subscribe used, so the user's other connections
        // keep their subscriptions.
        _presenceService.RemoveSubscription(connectionId);
        return Task.CompletedTask;
    }

    private async Task HandleException<T>(ConnectionMessage<T> request, Exception exception) where T : RequestBody
    {
        _logger.LogError("Error on {ClassName}: {Exception}", nameof(PresenceMessageHandler), exception);
        // The error is logged first. UnauthorizedAccessException then maps to an unauthorized
        // reply, and any other exception to a 500 error.
        if (exception is UnauthorizedAccessException)
            await request.Connection.ReplyUnauthorized(request.Message);
        else
            await request.Connection.ReplyError(request.Message, 500);
    }

    private async Task HandleUnauthorized<T>(ConnectionMessage<T> message) where T : RequestBody
    {
        // Reusing the exception path means a rejected request is logged and answered exactly like
        // an UnauthorizedAccessException thrown inside a handler.
        await HandleException(message, new UnauthorizedAccessException());
    }
}
