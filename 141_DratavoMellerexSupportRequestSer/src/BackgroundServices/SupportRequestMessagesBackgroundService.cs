/*
 * Hosted service that listens for support-request messages on the internal message bus and answers
 * each one on the connection it came from, handing the actual work to the support request,
 * subscription, auto-assignment and participant services. The signaling server type read in the
 * constructor decides which messages are wired up: a relation-maintainer server handles submit,
 * cancel and device lookups, and a dashboard server handles accept, resolve, dashboard
 * subscription and fetch, technician lookups and room queries. Each handler is passed to
 * SafeOperation.ExecuteSafeAsync together with HandleErrorMessagesFailure as its failure callback.
 * Alongside the subscriptions, ExecuteAsync runs a polling loop that pushes dashboard updates
 * whenever the support request service reports a change.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.SignalingService.Common.Utils;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;
using Dratavo.Mellerex.SupportRequestService.Implementation.Messages;
using Dratavo.DorriRo.Chat.InterServerMessaging;

namespace Dratavo.Mellerex.SupportRequestService.Host.Common.BackgroundServices;

public class SupportRequestMessagesBackgroundService : BackgroundService
{
    /// <summary>
    /// Used when a dashboard subscribe request leaves Take null, so a subscriber with no page size
    /// gets ten rows.
    /// </summary>
    private const int DefaultSupportRequestTake = 10;
    /// <summary>
    /// Used when Skip is null, so paging starts at the first item.
    /// </summary>
    private const int DefaultSupportRequestSkip = 0;
    /// <summary>
    /// Passed to the handler error log so entries name this service.
    /// </summary>
    private const string ServiceName = nameof(SupportRequestMessagesBackgroundService);

    private readonly ILogger<SupportRequestMessagesBackgroundService> logger;
    private readonly IInternalMessagesService internalMessagesService;
    private readonly ISupportRequestSubscriptionService supportRequestSubscriptionService;
    private readonly ISupportRequestAutoAssignmentService supportRequestAutoAssignmentService;
    private readonly IParticipantService participantService;
    private readonly ISupportRequestService supportRequestService;

    /// <summary>
    /// Collects every subscription made in SetupSubscriptions so Dispose can release them in one
    /// call.
    /// </summary>
    private readonly CompositeDisposable subscriptions = new();
    /// <summary>
    /// Read once in the constructor and never changed. A server type that matches neither branch in
    /// SetupSubscriptions gets no message subscriptions, but the dashboard loop still runs.
    /// </summary>
    private readonly SignalingServerType serverType;

    public SupportRequestMessagesBackgroundService(ILogger<SupportRequestMessagesBackgroundService> logger,
        IInternalMessagesService internalMessagesService, ISignalingServerInfoProvider signalingServerInfoProvider,
        ISupportRequestSubscriptionService supportRequestSubscriptionService,
        ISupportRequestAutoAssignmentService supportRequestAutoAssignmentService, IParticipantService participantService,
        ISupportRequestService supportRequestService)
    {
        this.logger = logger;
        this.internalMessagesService = internalMessagesService;
        this.supportRequestSubscriptionService = supportRequestSubscriptionService;
        this.supportRequestAutoAssignmentService = supportRequestAutoAssignmentService;
        this.participantService = participantService;
        this.supportRequestService = supportRequestService;

        // Only the server type is kept from the info provider; it is not read again later.
        this.serverType = signalingServerInfoProvider.ServerType;
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken)

    {
        // Subscriptions are set up synchronously before the loop starts. The returned task is the
        // loop itself, so the service keeps running until the stopping token is cancelled.
        SupportRequestMessagesBackgroundServiceLog.LogStartListeningForSupportRequestMessages(this.logger,
            LogLevel.Information);
        SetupSubscriptions();
        return RunUpdateDashboardUpdates(stoppingToken);
    }

    public override void Dispose()
    {
        // Disposing the composite ends every message subscription before the base class disposes.
        this.subscriptions.Dispose();
        base.Dispose();
    }

    private void SetupSubscriptions()
    {
        // Each pipeline takes messages of one type or name, checks the sender's connection with
        // Authorize, and calls HandleUnauthorized when that check fails. Here submit also passes
        // through IsAllowed with the "SupportRequest" key, while cancel and "SR_GET" do not.
        if (this.serverType == SignalingServerType.MellerexSignalingServiceRelationMaintainer)
        {
            this.subscriptions.Add(this.internalMessagesService.On<SupportRequestSubmitRequest>()
                .Authorize(message => message.Connection, HandleUnauthorized)
                .IsAllowed("SupportRequest")
                .SubscribeAsyncConcurrent(a =>
                    SafeOperation.ExecuteSafeAsync(a, HandleSupportRequestSubmit, HandleErrorMessagesFailure)));
            this.subscriptions.Add(this.internalMessagesService.On<SupportRequestCancelRequest>()
                .Authorize(message => message.Connection, HandleUnauthorized)
                .SubscribeAsyncConcurrent(a =>
                    SafeOperation.ExecuteSafeAsync(a, HandleSupportRequestCancel, HandleErrorMessagesFailure)));
            // "SR_GET" is also subscribed in the dashboard branch, but only one branch runs per
            // server type. On this server it resolves to a lookup by device, and on a dashboard
            // server to a lookup by technician.
            this.subscriptions.Add(this.internalMessagesService.On("SR_GET")
                .Authorize(message => message.Connection, HandleUnauthorized)
                .SubscribeAsyncConcurrent(a =>
                    SafeOperation.ExecuteSafeAsync(a, HandleSupportRequestGetByDeviceId, HandleErrorMessagesFailure)));
        }

        if (this.serverType == SignalingServerType.DashboardSignalingService)
        {
            this.subscriptions.Add(this.internalMessagesService.On<SupportRequestAcceptRequest>()
                .Authorize(message => message.Connection, HandleUnauthorized)
                .IsAllowed("SupportRequest")
                .SubscribeAsyncConcurrent(a =>
                    SafeOperation.ExecuteSafeAsync(a, HandleSupportRequestAccept, HandleErrorMessagesFailure)));
            this.subscriptions.Add(this.internalMessagesService.On<SupportRequestResolveRequest>()
                .Authorize(message => message.Connection, HandleUnauthorized)
                .IsAllowed("SupportRequest")
                .SubscribeAsyncConcurrent(a =>
                    SafeOperation.ExecuteSafeAsync(a, HandleSupportRequestResolve, HandleErrorMessagesFailure)));
            // Unsubscribe is the only dashboard message here without the IsAllowed step.
            this.subscriptions.Add(this.internalMessagesService.On("SR_DASH_USUB")
                .Authorize(message => message.Connection, HandleUnauthorized)
                .SubscribeAsyncConcurrent(a =>
                    SafeOperation.ExecuteSafeAsync(a, HandleSupportRequestDashUnsubscribe, HandleErrorMessagesFailure)));
            this.subscriptions.Add(this.internalMessagesService.On<SupportRequestSubscribeRequest>()
                .Authorize(message => message.Connection, HandleUnauthorized)
                .IsAllowed("SupportRequest")
                .SubscribeAsyncConcurrent(a =>
                    SafeOperation.ExecuteSafeAsync(a, HandleSupportRequestDashSubscribe, HandleErrorMessagesFailure)));
            this.subscriptions.Add(this.internalMessagesService.On("SR_DASH_FETCH")
                .Authorize(message => message.Connection, HandleUnauthorized)
                .IsAllowed("SupportRequest")
                .SubscribeAsyncConcurrent(a =>
                    SafeOperation.ExecuteSafeAsync(a, HandleSupportRequestDashFetch, HandleErrorMessagesFailure)));
            this.subscriptions.Add(this.internalMessagesService.On("SR_GET")
                .Authorize(message => message.Connection, HandleUnauthorized)
                .IsAllowed("SupportRequest")
                .SubscribeAsyncConcurrent(a =>
                    SafeOperation.ExecuteSafeAsync(a, HandleSupportRequestGetByTechnicianId, HandleErrorMessagesFailure)));
            this.subscriptions.Add(this.internalMessagesService.On<SupportRequestGetActiveByRoomRequest>()
                .Authorize(message => message.Connection, HandleUnauthorized)
                .IsAllowed("SupportRequest")
                .SubscribeAsyncConcurrent(a =>
                    SafeOperation.ExecuteSafeAsync(a, HandleSupportRequestGetActiveByRoomRequest, HandleErrorMessagesFailure)));
        }
    }

    /// <summary>
    /// Polls DashboardChanged every 100 ms. When it reports a change, the update is sent while a
    /// 2000 ms delay runs beside it, and the loop waits for both. A send that takes 500 ms
    /// therefore still occupies 2000 ms, and one that takes 3000 ms occupies 3000 ms, so updates go
    /// out at most about once every two seconds.
    /// </summary>
    private async Task RunUpdateDashboardUpdates(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            if (!this.supportRequestService.DashboardChanged())
            {
                try
                {
                    await Task.Delay(100, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    // Task.Delay throws TaskCanceledException once the token is cancelled, which
                    // ends the loop quietly.
                    break;
                }

                continue;
            }

            try
            {
                await Task.WhenAll(this.supportRequestService.SendDashboardUpdate(cancellationToken),
                    Task.Delay(2000, cancellationToken));
            }
            catch (TaskCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                // Any other exception from the send is logged. The loop then re-checks the token
                // and carries on, so one failed update does not stop later ones.
                this.logger.LogError("SendDashboardUpdate() thrown exception: {Ex}", ex);
            }
        }
    }

    /// <summary>
    /// The service receives a callback that replies with a SupportRequestSubmitResponse for the
    /// created request. The returned code decides what this method does next.
    /// </summary>
    private async Task HandleSupportRequestSubmit(ConnectionMessage<SupportRequestSubmitRequest> message)
    {
        var connection = message.Connection;
        var body = message.Message.Body;
        var queueId = body.QueueId;
        var (code, supportRequest) = await this.supportRequestService.HandleSupportRequestSubmit(connection.User,
            body.Type, queueId,
            async supportRequest =>
            {
                await connection.Reply(message.Message, new SupportRequestSubmitResponse { Request = supportRequest });
            });
        // A code of 0 means no further reply is sent from here.
        if (code == 0)
        {
            return;
        }

        // For a non-zero code, the error reply carries the request in its body when the service
        // returned one, and a bare code otherwise.
        if (supportRequest == null)
        {
            await connection.ReplyError(message.Message, code);
        }
        else
        {
            var supportRequestSubmitResponse = new SupportRequestSubmitResponse { Request = supportRequest };
            await connection.ReplyError(message.Message, supportRequestSubmitResponse, code);
        }
    }

    private async Task HandleSupportRequestCancel(ConnectionMessage<SupportRequestCancelRequest> message)
    {
        var connection = message.Connection;
        // The second argument is passed as true. A false result is reported to the client as 404.
        var success = await this.supportRequestService.HandleSupportRequestCancel(message.Message.Body.Id, true);

        if (success)
        {
            await connection.Reply(message.Message, new ContentLessMessage());
        }
        else
        {
            await connection.ReplyError(message.Message, (int)HttpStatusCode.NotFound);
        }
    }

    private async Task HandleSupportRequestAccept(ConnectionMessage<SupportRequestAcceptRequest> message)
    {
        var connection = message.Connection;
        // The technician id is the connection user's ExternalId parsed as a Guid. An id that does
        // not parse is rejected with 403 before the service is called.
        if (!Guid.TryParse(GetUserId(connection), out var technicianId))
        {
            await connection.ReplyError(message.Message, (int)HttpStatusCode.Forbidden);
            return;
        }

        var (code, supportRequest) =
            await this.supportRequestService.HandleSupportRequestAccept(message.Message.Body.Id,
                technicianId);
        // Case order matters. OK is matched first, so success is acknowledged even if no request
        // came back. The null guard comes next, so Conflict and Gone only reach their notify
        // helpers with a non-null request. For example, Conflict with a null request produces a
        // plain 409 error.
        switch (code)
        {
            case HttpStatusCode.OK:
                await connection.Reply(message.Message, new ContentLessMessage());
                break;
            case var _ when supportRequest == null:
                await connection.ReplyError(message.Message, (int)code);
                break;
            case HttpStatusCode.Conflict:
                await NotifyParticipantHasBeenBusy(message, supportRequest);
                break;
            case HttpStatusCode.Gone:
                await NotifySupportRequestClosed(message, supportRequest);
                break;
            default:
                await NotifyBadRequest(message, supportRequest, code);
                break;
        }
    }

    private async Task HandleSupportRequestResolve(ConnectionMessage<SupportRequestResolveRequest> message)
    {
        var connection = message.Connection;
        // A false result is reported as 404, and success gets an empty reply.
        var success = await this.supportRequestService.HandleSupportRequestResolve(message.Message.Body.Id);
        if (!success)
        {
            await connection.ReplyError(message.Message, (int)HttpStatusCode.NotFound);
        }
        else
        {
            await connection.Reply(message.Message, new ContentLessMessage());
        }
    }

    private async Task HandleSupportRequestDashUnsubscribe(ConnectionMessage<ContentLessMessage> message)
    {
        var connection = message.Connection;
        // Drops the stored dashboard config for this connection. The client gets an empty
        // acknowledgement afterwards.
        this.supportRequestSubscriptionService.RemoveSubscription(connection);
        await connection.Reply(message.Message, new ContentLessMessage());
    }

    private async Task HandleSupportRequestDashSubscribe(
        ConnectionMessage<SupportRequestSubscribeRequest> message)
    {
        var request = message.Message.Body;
        // Sorting is checked first. An unparseable SortBy gets a 400 reply, and no subscription is
        // stored.
        if (!this.supportRequestService.TryParseSorting(request.SortBy, out var sortProperty, out var sortDesc))
        {
            await message.Connection.ReplyError(message.Message, (int)HttpStatusCode.BadRequest);
            return;
        }

        // Null paging values fall back to the defaults, so Take null with Skip 20 becomes Take 10
        // with Skip 20. The other fields are copied as given.
        var config = new SupportRequestGetConfig
        {
            Take = request.Take ?? DefaultSupportRequestTake,
            Skip = request.Skip ?? DefaultSupportRequestSkip,
            Status = request.Status,
            Filter = request.Filter,
            QueueId = request.QueueId,
            SortBy = sortProperty,
            SortDesc = sortDesc,
            IncludeCharts = request.IncludeCharts,
            DynamicGridUpdate = request.DynamicGridUpdate
        };

        var connection = message.Connection;
        // The config is stored per connection so later SR_DASH_FETCH messages can reuse it without
        // resending it. An immediate fetch with the same config then answers the subscribe
        // request.
        this.supportRequestSubscriptionService.SetSubscription(connection, config);

        var response = await this.supportRequestService.HandleSupportRequestDashFetch(connection.User?.ExternalId, config);
        await connection.Reply(message.Message, response);
    }

    private async Task HandleSupportRequestDashFetch(ConnectionMessage<ContentLessMessage> message)
    {
        var connection = message.Connection;
        // Only works after a subscribe on the same connection. Without a stored config, the client
        // gets 400.
        var config = this.supportRequestSubscriptionService.GetSubscription(connection);
        if (config == null)
        {
            await connection.ReplyError(message.Message, (int)HttpStatusCode.BadRequest);
            return;
        }

        var response = await this.supportRequestService.HandleSupportRequestDashFetch(connection.User?.ExternalId, config);
        await connection.Reply(message.Message, response);
    }

    private async Task HandleSupportRequestGetByTechnicianId(ConnectionMessage<ContentLessMessage> message)
    {
        var connection = message.Connection;
        // Unlike accept, an ExternalId that does not parse as a Guid is answered here with 404.
        if (!Guid.TryParse(GetUserId(connection), out var technicianId))
        {
            await connection.ReplyError(message.Message, (int)HttpStatusCode.NotFound);
            return;
        }

        var supportRequests = await this.supportRequestService.HandleSupportRequestGetByTechnicianId(technicianId);
        // Only Accepted requests go back in the reply. New ones are handed to the auto-assignment
        // service after the reply has been sent.
        var activeSupportRequests = supportRequests.Where(x => x.Status == SupportRequestStatus.Accepted);
        var newSupportRequests = supportRequests.Where(x => x.Status == SupportRequestStatus.New);
        await connection.Reply(message.Message,
            new SupportRequestGetByIdResponse { Requests = activeSupportRequests });
        await this.supportRequestAutoAssignmentService.NotifyTechnician(technicianId, newSupportRequests);
    }

    private async Task HandleSupportRequestGetByDeviceId(ConnectionMessage<ContentLessMessage> message)
    {
        var connection = message.Connection;
        // The ExternalId is passed as a string without Guid parsing, unlike the technician paths.
        var supportRequests = await this.supportRequestService.HandleSupportRequestGetByDeviceId(GetUserId(connection));
        await connection.Reply(message.Message,
            new SupportRequestGetByIdResponse { Requests = supportRequests });
    }

    private async Task HandleSupportRequestGetActiveByRoomRequest(
        ConnectionMessage<SupportRequestGetActiveByRoomRequest> request)
    {
        var requestConnection = request.Connection;
        // The room ids from the request body go straight to the service, and the result is
        // returned as the response body.
        var supportRequests =
            await this.supportRequestService.GetActiveSupportRequestByRooms(request.Message.Body.RoomIds);

        await requestConnection.Reply(request.Message,
            new SupportRequestGetActiveByRoomRessponse() { SupportRequests = supportRequests });
    }

    /// <summary>
    /// Every failure is logged first. An UnauthorizedAccessException then becomes an unauthorized
    /// reply, and any other exception becomes a 500 error.
    /// </summary>
    private async Task HandleErrorMessagesFailure<T>(ConnectionMessage<T> request, Exception exception)
        where T : RequestBody
    {
        SupportRequestMessagesBackgroundServiceLog.LogErrorOnHandler(this.logger, ServiceName, exception);
        if (exception is UnauthorizedAccessException)
        {
            await request.Connection.ReplyUnauthorized(request.Message);
        }
        else
        {
            await request.Connection.ReplyError(request.Message, (int)HttpStatusCode.InternalServerError);
        }
    }

    /// <summary>
    /// Reached only from accept for codes other than OK, Conflict and Gone. The reply echoes the
    /// service's code with the request id and device id in the body.
    /// </summary>
    private async Task NotifyBadRequest(ConnectionMessage<SupportRequestAcceptRequest> request,
        SupportRequest? supportRequest, HttpStatusCode code)
    {
        if (supportRequest is null)
        {
            return;
        }

        var message = new GenericSupportRequestErrorMessage
        {
            SupportRequestId = supportRequest.Id,
            DeviceId = supportRequest.DevId
        };
        await request.Connection.ReplyError(request.Message, message, (int)code);
    }

    private async Task NotifySupportRequestClosed(ConnectionMessage<SupportRequestAcceptRequest> request,
        SupportRequest? supportRequest)
    {
        if (supportRequest is null)
        {
            return;
        }

        // HasBeenResolved is true only when both RoomId and TechId are set on the closed request.
        // The reply uses status 410.
        var exceptionMessage = new SupportRequestAlreadyClosedExceptionMessage
        {
            SupportRequestId = supportRequest.Id,
            HasBeenResolved = supportRequest.RoomId != null && supportRequest.TechId != null
        };
        await request.Connection.ReplyError(request.Message, exceptionMessage, (int)HttpStatusCode.Gone);
    }

    private async Task NotifyParticipantHasBeenBusy(ConnectionMessage<SupportRequestAcceptRequest> request,
        SupportRequest? supportRequest)
    {
        if (supportRequest is null)
        {
            return;
        }

        // Looks up two participants, the device by DevId and the technician by TechId as a string.
        // Their internal ids and names fill the 409 body so the client can see who holds the
        // request.
        var mellerexParticipant = await this.participantService.GetByExternalId(supportRequest.DevId);
        var technician = await this.participantService.GetByExternalId(supportRequest.TechId.ToString()!);
        var exceptionMessage = new ParticipantBusyExceptionMessage
        {
            MellerexParticipantId = technician.Id,
            UserDisplayName = technician.DisplayName,
            DeviceId = supportRequest.DevId,
            MellerexDeviceId = mellerexParticipant.Id,
            DeviceName = supportRequest.DevName
        };
        await request.Connection.ReplyError(request.Message, exceptionMessage, (int)HttpStatusCode.Conflict);
    }

    private static string GetUserId(ISignalingConnection connection)
    {
        // The null-forgiving operator suppresses only the compiler warning. A connection without a
        // User throws NullReferenceException here, inside whichever handler called this.
        return connection.User!.ExternalId;
    }

    private async Task HandleUnauthorized<T>(ConnectionMessage<T> message)
        where T : RequestBody
    {
        // Authorization failures are sent through the same path as handler exceptions, using a new
        // UnauthorizedAccessException. The failure is logged and the client gets the unauthorized
        // reply.
        await HandleErrorMessagesFailure(message, new UnauthorizedAccessException());
    }
}
