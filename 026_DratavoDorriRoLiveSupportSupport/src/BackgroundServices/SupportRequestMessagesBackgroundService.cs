/*
 * A hosted background service that listens for support-request messages arriving through the
 * internal messaging service, answers each one on the connection it came from, and pushes
 * dashboard updates while the host runs. ExecuteAsync first registers subscriptions chosen by the
 * signaling server type: XDS gets the technician and dashboard handlers, and LANDANIX gets the
 * participant submit, cancel and get handlers. It then ties their disposal to the stopping token
 * through the shared CompositeDisposable and returns a polling loop that sends dashboard updates
 * whenever the support request service reports a change. Each subscription authorizes the
 * connection, and most also require the "SupportRequest" permission. Handlers run inside
 * SafeOperation.ExecuteSafeAsync with HandleExceptionAsync as the failure path; they delegate the
 * work to ISupportRequestService and turn its results into replies or error codes.
 */
using System.Net;
using System.Reactive.Disposables;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Messages;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Host.Common.BackgroundServices;

/// <summary>
/// A background service for listening to support request operations messages.
/// </summary>
public class SupportRequestMessagesBackgroundService : BackgroundService
{
    /// <summary>
    /// Page size used when a dashboard subscribe request leaves Take null.
    /// </summary>
    private const int DEFAULT_SAVED_QUERY_GRID_TAKE = 10;
    /// <summary>
    /// Offset used when a dashboard subscribe request leaves Skip null, so the first page is shown
    /// by default.
    /// </summary>
    private const int DEFAULT_SAVED_QUERY_GRID_SKIP = 0;
    /// <summary>
    /// Passed with every handler error to the log helper so entries can be traced to this service.
    /// </summary>
    private const string LOG_PREFIX = "SupportRequestMessagesBackgroundService";
    private readonly ILogger<SupportRequestMessagesBackgroundService> _logger;
    private readonly IInternalMessagesService _internalMessagesService;
    private readonly ISupportRequestSubscriptionService _supportRequestSubscriptionService;
    private readonly ISupportRequestAutoAssignmentService _supportRequestAutoAssignmentService;
    private readonly IParticipantService _participantService;
    private readonly ISupportRequestService _supportRequestService;
    /// <summary>
    /// Read once at construction; SetSubscriptions uses it to decide which message handlers exist
    /// for the life of the service.
    /// </summary>
    private readonly SignalingServerType _signalingServerType;
    /// <summary>
    /// Holds every message subscription so that all of them can be disposed together when the
    /// stopping token fires.
    /// </summary>
    private readonly CompositeDisposable _compositeDisposable;

    /// <summary>
    /// Initializes a new instance of the <see cref="SupportRequestMessagesBackgroundService"/> class.
    /// </summary>
    public SupportRequestMessagesBackgroundService(
        ILogger<SupportRequestMessagesBackgroundService> logger,
        IInternalMessagesService internalMessagesService,
        ISignalingServerInfoProvider signalingServerInfoProvider,
        ISupportRequestSubscriptionService supportRequestSubscriptionService,
        ISupportRequestAutoAssignmentService supportRequestAutoAssignmentService,
        IParticipantService participantService,
        ISupportRequestService supportRequestService)
    {
        _logger = logger;
        _compositeDisposable = new CompositeDisposable();
        _internalMessagesService = internalMessagesService;
        _supportRequestSubscriptionService = supportRequestSubscriptionService;
        _supportRequestAutoAssignmentService = supportRequestAutoAssignmentService;
        _supportRequestService = supportRequestService;
        _participantService = participantService;
        _signalingServerType = signalingServerInfoProvider.ServerType;
    }

    /// <inheritdoc/>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        SupportRequestMessagesBackgroundServiceLog.LogStartListeningForSupportRequestMessages(_logger, LogLevel.Information);
        // Subscriptions are created before the token callback is registered; if the token is
        // already canceled, Register runs the callback at once, so the subscriptions are cleared
        // right away.
        SetSubscriptions();
        // CompositeDisposable.Clear disposes each subscription and empties the container, which
        // stops handlers from receiving new messages.
        stoppingToken.Register(() => _compositeDisposable.Clear());
        // The returned task is the dashboard loop, so the host sees the service as running until
        // that loop exits on cancellation.
        return StartSendDashboardUpdate(stoppingToken);
    }

    #region Setup Subscriptions

    /// <summary>
    /// Sets up event listeners for various support request messages based on the server type.
    /// </summary>
    private void SetSubscriptions()
    {
        // These are two separate checks on one value, so at most one group is registered; a server
        // type that matches neither gets no handlers, and only the dashboard loop runs.
        if(_signalingServerType == SignalingServerType.XDS)
        {
            SetPcPresenceSubscriptions();
        }

        if(_signalingServerType == SignalingServerType.LANDANIX)
        {
            SetParticipantSubscriptions();
        }
    }

    /// <summary>
    /// Sets up event listeners for support request messages specifically for participants.
    /// </summary>
    private void SetParticipantSubscriptions()
    {
        // Submitting needs both an authorized connection and the "SupportRequest" permission.
        _compositeDisposable.Add(_internalMessagesService
            .On<SupportRequestSubmitRequest>()
            .Authorize(x => x.Connection, HandleUnauthorizedAsync)
            .IsAllowed("SupportRequest")
            .SubscribeAsyncConcurrent(message => SafeOperation.ExecuteSafeAsync(message, HandleSupportRequestSubmitMessage, HandleExceptionAsync)));

        // Cancel is only authorized and has no permission check, unlike submit.
        _compositeDisposable.Add(_internalMessagesService
            .On<SupportRequestCancelRequest>()
            .Authorize(x => x.Connection, HandleUnauthorizedAsync)
            .SubscribeAsyncConcurrent(message => SafeOperation.ExecuteSafeAsync(message, HandleSupportRequestCancelMessage, HandleExceptionAsync)));

        // The same "SR_GET" topic is also registered for XDS with a different handler; the server
        // type decides which meaning applies on this host.
        _compositeDisposable.Add(_internalMessagesService
            .On("SR_GET")
            .Authorize(x => x.Connection, HandleUnauthorizedAsync)
            .SubscribeAsyncConcurrent(message => SafeOperation.ExecuteSafeAsync(message, HandleSupportRequestGetMessage, HandleExceptionAsync)));
    }

    /// <summary>
    /// Sets up event listeners for support request messages specifically for PC presences.
    /// </summary>
    private void SetPcPresenceSubscriptions()
    {
        _compositeDisposable.Add(_internalMessagesService
            .On<SupportRequestAcceptRequest>()
            .Authorize(x => x.Connection, HandleUnauthorizedAsync)
            .IsAllowed("SupportRequest")
            .SubscribeAsyncConcurrent(message => SafeOperation.ExecuteSafeAsync(message, HandleSupportRequestAcceptMessage, HandleExceptionAsync)));

        _compositeDisposable.Add(_internalMessagesService
            .On<SupportRequestResolveRequest>()
            .Authorize(x => x.Connection, HandleUnauthorizedAsync)
            .IsAllowed("SupportRequest")
            .SubscribeAsyncConcurrent(message => SafeOperation.ExecuteSafeAsync(message, HandleSupportRequestResolveMessage, HandleExceptionAsync)));

        // Unsubscribe skips the permission check, so any authorized connection can drop its
        // dashboard subscription.
        _compositeDisposable.Add(_internalMessagesService
            .On("SR_DASH_USUB")
            .Authorize(x => x.Connection, HandleUnauthorizedAsync)
            .SubscribeAsyncConcurrent(message => SafeOperation.ExecuteSafeAsync(message, HandleSupportRequestDashUSubMessage, HandleExceptionAsync)));

        _compositeDisposable.Add(_internalMessagesService
            .On<SupportRequestSubscribeRequest>()
            .Authorize(x => x.Connection, HandleUnauthorizedAsync)
            .IsAllowed("SupportRequest")
            .SubscribeAsyncConcurrent(message => SafeOperation.ExecuteSafeAsync(message, HandleSupportRequestDashSubMessage, HandleExceptionAsync)));

        _compositeDisposable.Add(_internalMessagesService
            .On("SR_DASH_FETCH")
            .Authorize(x => x.Connection, HandleUnauthorizedAsync)
            .IsAllowed("SupportRequest")
            .SubscribeAsyncConcurrent(message => SafeOperation.ExecuteSafeAsync(message, HandleSupportRequestDashFetchMessage, HandleExceptionAsync)));

        _compositeDisposable.Add(_internalMessagesService
            .On("SR_GET")
            .Authorize(x => x.Connection, HandleUnauthorizedAsync)
            .IsAllowed("SupportRequest")
            .SubscribeAsyncConcurrent(message => SafeOperation.ExecuteSafeAsync(message, HandleTechnicianGetByIdMessage, HandleExceptionAsync)));

        _compositeDisposable.Add(_internalMessagesService
            .On<SupportRequestGetActiveByRoomRequest>()
            .Authorize(x => x.Connection, HandleUnauthorizedAsync)
            .IsAllowed("SupportRequest")
            .SubscribeAsyncConcurrent(message => SafeOperation.ExecuteSafeAsync(message, HandleSupportRequestoGetActiveByRoomsMessage, HandleExceptionAsync)));
    }

    #endregion Setup Subscriptions

    #region Subscription Handlers

    /// <summary>
    /// Handles support request submit message and writes response to it's connection.
    /// </summary>
    private async Task HandleSupportRequestSubmitMessage(ConnectionMessage<SupportRequestSubmitRequest> message)
    {
        var connection = message.Connection;

        var submission = message.Message.Body;

        // The callback sends the success reply with the request; the service decides whether and
        // when to invoke it. A code of zero means no error reply is sent here.
        var (code, supportRequest) = await _supportRequestService.HandleSupportRequestSubmit(connection.User, submission.Type, submission.QueueId, async supportRequest =>
        {
            await connection.Reply(message.Message, new SupportRequestSubmitResponse { Request = supportRequest });
        });

        if (code != 0)
        {
            // Without a request object only the bare code is returned; otherwise the error reply
            // also carries the request so the client can see its state.
            if (supportRequest == null)
            {
                await connection.ReplyError(message.Message, code);
                return;
            }

            var exceptionResponse = new SupportRequestSubmitResponse { Request = supportRequest };
            await connection.ReplyError(message.Message, exceptionResponse, code);
        }
    }

    /// <summary>
    /// Handles support request accept message.
    /// </summary>
    private async Task HandleSupportRequestAcceptMessage(ConnectionMessage<SupportRequestAcceptRequest> message)
    {
        var connection = message.Connection;

        // The technician identity is the connection user's external id parsed as a Guid; a value
        // that does not parse is rejected with 403 Forbidden before the service is called.
        if (!Guid.TryParse(GetExternalId(connection), out var technicianId))
        {
            await connection.ReplyError(message.Message, (int)HttpStatusCode.Forbidden);
            return;
        }

        var (code, supportRequest) = await _supportRequestService.HandleSupportRequestAccept(message.Message.Body.Id, technicianId);

        // Success replies with an empty body; failures without a request object get only the
        // status code.
        if (code == HttpStatusCode.OK)
        {
            await connection.Reply(message.Message, new ContentLessMessage());
        }
        else if (supportRequest == null)
        {
            await connection.ReplyError(message.Message, (int)code);
        }
        else
        {
            // With a request object, Conflict becomes a detailed 409 busy reply, Gone becomes a
            // detailed 410 closed reply, and any other code becomes a generic error carrying the
            // same code.
            switch (code)
            {
                case HttpStatusCode.Conflict:
                    await ParticipantIsBusy(message, supportRequest);
                    break;

                case HttpStatusCode.Gone:
                    await SupportRequestAlreadyClosed(message, supportRequest);
                    break;

                default:
                    await OtherError(message, supportRequest, code);
                    break;
            }
        }
    }

    /// <summary>
    /// Handles support request cancel message.
    /// </summary>
    private async Task HandleSupportRequestCancelMessage(ConnectionMessage<SupportRequestCancelRequest> message)
    {
        var connection = message.Connection;

        // A false result is reported to the caller as 404 NotFound.
        var canceled = await _supportRequestService.HandleSupportRequestCancel(message.Message.Body.Id, true);

        if (canceled)
        {
            await connection.Reply(message.Message, new ContentLessMessage());
        }
        else
        {
            await connection.ReplyError(message.Message, (int)HttpStatusCode.NotFound);
        }
    }

    /// <summary>
    /// Handles support request resolve message.
    /// </summary>
    private async Task HandleSupportRequestResolveMessage(ConnectionMessage<SupportRequestResolveRequest> message)
    {
        var connection = message.Connection;

        // The variable holds the resolve result; false becomes 404 NotFound, and true becomes an
        // empty success reply.
        var canceled = await _supportRequestService.HandleSupportRequestResolve(message.Message.Body.Id);

        if (!canceled)
        {
            await connection.ReplyError(message.Message, (int)HttpStatusCode.NotFound);
        }
        else
        {
            await connection.Reply(message.Message, new ContentLessMessage());
        }
    }

    /// <summary>
    /// Handles support request dashboard unsubscribe message.
    /// </summary>
    private async Task HandleSupportRequestDashUSubMessage(ConnectionMessage<ContentLessMessage> message)
    {
        var connection = message.Connection;

        // The reply is sent whether or not the connection had a stored subscription.
        _supportRequestSubscriptionService.RemoveSubscription(connection);

        await connection.Reply(message.Message, new ContentLessMessage());
    }

    /// <summary>
    /// Handles support dashboard subscribe message.
    /// </summary>
    private async Task HandleSupportRequestDashSubMessage(ConnectionMessage<SupportRequestSubscribeRequest> message)
    {
        var connection = message.Connection;
        var dashboardRequest = message.Message.Body;

        // SortBy must parse into a sorting name and direction; if it does not, the request gets
        // 400 and nothing is stored.
        if (!_supportRequestService.TryParseSorting(dashboardRequest.SortBy, out var sortingName, out var sortDesc))
        {
            await connection.ReplyError(message.Message, (int)HttpStatusCode.BadRequest);
            return;
        }

        // Null paging values fall back to the defaults, for example Take null and Skip 20 gives
        // take 10, skip 20; all other fields are copied unchanged.
        var subscriptionRequest = new SupportRequestGetConfig
        {
            Take = dashboardRequest.Take ?? DEFAULT_SAVED_QUERY_GRID_TAKE,
            Skip = dashboardRequest.Skip ?? DEFAULT_SAVED_QUERY_GRID_SKIP,
            Status = dashboardRequest.Status,
            Filter = dashboardRequest.Filter,
            QueueId = dashboardRequest.QueueId,
            SortBy = sortingName,
            SortDesc = sortDesc,
            IncludeCharts = dashboardRequest.IncludeCharts,
            DynamicGridUpdate = dashboardRequest.DynamicGridUpdate
        };

        // The settings are stored before the first fetch, so a later SR_DASH_FETCH from this
        // connection reuses exactly this configuration.
        _supportRequestSubscriptionService.SetSubscription(connection, subscriptionRequest);

        // A connection without a user passes a null external id to the fetch.
        var response = await _supportRequestService.HandleSupportRequestDashFetch(connection.User?.ExternalId, subscriptionRequest);

        await connection.Reply(message.Message, response);
    }

    /// <summary>
    /// Handles support request dashboard fetch message.
    /// </summary>
    private async Task HandleSupportRequestDashFetchMessage(ConnectionMessage<ContentLessMessage> message)
    {
        var connection = message.Connection;

        // Fetch only works after a subscribe on the same connection; without stored settings it
        // replies 400.
        var saveQueryGridSettings = _supportRequestSubscriptionService.GetSubscription(connection);

        if (saveQueryGridSettings == null)
        {
            await connection.ReplyError(message.Message, 400);
            return;
        }

        var response = await _supportRequestService.HandleSupportRequestDashFetch(connection.User?.ExternalId, saveQueryGridSettings);

        await connection.Reply(message.Message, response);
    }

    /// <summary>
    /// Handles the support request get messages from a participant client.
    /// </summary>
    /// <param name="message">The message containing the request for support requests associated with a device.</param>
    private async Task HandleSupportRequestGetMessage(ConnectionMessage<ContentLessMessage> message)
    {
        var connection = message.Connection;
        // For participant clients, the connection user's external id is used as the device id for
        // the lookup.
        var supportRequests = await _supportRequestService.HandleSupportRequestGetByDeviceId(GetExternalId(connection));

        await connection.Reply(message.Message,
            new SupportRequestGetByIdResponse
            {
                Requests = supportRequests
            });
    }

    /// <summary>
    /// Handles the TechnicianGetById messages from a support request client.
    /// </summary>
    /// <param name="message">The message containing the request for support requests associated with a technician.</param>
    private async Task HandleTechnicianGetByIdMessage(ConnectionMessage<ContentLessMessage> message)
    {
        var connection = message.Connection;

        // An unparseable technician id here yields 404, whereas the accept handler answers 403 for
        // the same condition.
        if (!Guid.TryParse(GetExternalId(connection), out var technicianId))
        {
            await connection.ReplyError(message.Message, (int)HttpStatusCode.NotFound);
            return;
        }

        var allRequests = await _supportRequestService.HandleSupportRequestGetByTechnicianId(technicianId);
        // Where is deferred, so each sequence filters allRequests when it is enumerated; the reply
        // carries only InProgress requests.
        var pendingRequests = allRequests.Where(x => x.Status == SupportRequestStatus.InProgress);
        var acceptedRequests = allRequests.Where(x => x.Status == SupportRequestStatus.New);

        await connection.Reply(message.Message,
            new SupportRequestGetByIdResponse
            {
                Requests = pendingRequests
            });

        // Requests in New status go to the auto-assignment service only after the reply has been
        // sent.
        await _supportRequestAutoAssignmentService.NotifyTechnician(technicianId, acceptedRequests);
    }

    /// <summary>
    /// Handles the SupportRequestGetActiveByRoom messages from a support request client.
    /// </summary>
    /// <param name="request">The message containing the request for support requests associated with a room ids.</param>
    private async Task HandleSupportRequestoGetActiveByRoomsMessage(ConnectionMessage<SupportRequestGetActiveByRoomRequest> request)
    {
        var connection = request.Connection;
        // The room ids from the request body are passed straight to the service, and its result is
        // returned as is.
        var supportRequests = await _supportRequestService.GetActiveSupportRequestByRooms(request.Message.Body.RoomIds);

        await connection.Reply(request.Message, new SupportRequestGetActiveByRoomRessponse
        {
            SupportRequests = supportRequests
        });
    }

    #endregion Subscription Handlers

    #region Helper

    /// <summary>
    /// A function that sends updated support requests to entitled listeners.
    /// </summary>
    /// <param name="stoppingToken">A stopping notification.</param>
    private async Task StartSendDashboardUpdate(CancellationToken stoppingToken)
    {
        // With no change pending, the loop checks again every 100 ms. With a change, it sends the
        // update and a 2-second delay together, so one iteration lasts as long as the slower of
        // the two. For example, a 300 ms send still waits 2000 ms, while a 3 s send takes 3 s.
        while (!stoppingToken.IsCancellationRequested)
        {
            if (!_supportRequestService.DashboardChanged())
            {
                try
                {
                    // Task.Delay throws TaskCanceledException when the token is canceled, which
                    // ends the loop cleanly.
                    await Task.Delay(100, stoppingToken);
                }
                catch (TaskCanceledException)
                {
                    break;
                }

                continue;
            }

            try
            {
                await Task.WhenAll(
                    _supportRequestService.SendDashboardUpdate(stoppingToken),
                    Task.Delay(2000, stoppingToken));
            }
            catch (TaskCanceledException)
            {
                // Cancellation during a send or its delay also ends the loop.
                break;
            }
            catch (Exception ex)
            {
                // Other failures are logged and the loop continues, so one failed update does not
                // stop later ones.
                _logger.LogError("SendDashboardUpdate() thrown exception: {Ex}", ex);
            }
        }
    }

    /// <summary>
    /// Replies to a request whose connection failed authorization.
    /// </summary>
    /// <typeparam name="T">Type of connection request body.</typeparam>
    /// <param name="message">Connection request.</param>
    private async Task HandleUnauthorizedAsync<T>(ConnectionMessage<T> message)
        where T : RequestBody
    {
        // Routing through the exception handler gives unauthorized requests the same logging and
        // the ReplyUnauthorized branch.
        await HandleExceptionAsync(message, new UnauthorizedAccessException());
    }

    /// <summary>
    /// Handles unexpected exceptions of the main pipeline and replies with an error.
    /// </summary>
    /// <typeparam name="T">Type of connection request body.</typeparam>
    /// <param name="request">Connection request.</param>
    /// <param name="exception">The exception that occurred.</param>
    private async Task HandleExceptionAsync<T>(ConnectionMessage<T> request, Exception exception)
        where T : RequestBody
    {
        // Every exception is logged first, including authorization failures, before the reply type
        // is chosen.
        SupportRequestMessagesBackgroundServiceLog.LogErrorOnHandler(_logger, LOG_PREFIX, exception);

        if (exception is UnauthorizedAccessException)
        {
            // Only UnauthorizedAccessException gets the unauthorized reply; any other exception
            // becomes a 500 error reply.
            await request.Connection.ReplyUnauthorized(request.Message);
        }
        else
        {
            await request.Connection.ReplyError(request.Message, 500);
        }
    }

    /// <summary>
    /// Get user's Id from the connection.
    /// </summary>
    /// <param name="connection">A signaling connection.</param>
    /// <returns>User's id.</returns>
    private static string GetExternalId(ISignalingConnection connection) => connection.User.ExternalId;

    #endregion Helper

    #region Messages

    /// <summary>
    /// Handles a scenario where the technician is busy.
    /// </summary>
    private async Task ParticipantIsBusy(ConnectionMessage<SupportRequestAcceptRequest> request, SupportRequest supportRequest)
    {
        // Nothing is sent when the request is null.
        if (supportRequest != null)
        {
            // Two lookups are made: the device participant by DevId and the technician participant
            // by TechId. Their ids and the technician's display name fill the busy reply.
            var participant = await _participantService.GetByExternalId(supportRequest.DevId);
            var mellerexParticipant = await _participantService.GetByExternalId(supportRequest.TechId.ToString());

            var participantBusyExceptionMessage = new ParticipantBusyExceptionMessage
            {
                MellerexParticipantId = mellerexParticipant.Id,
                UserDisplayName = mellerexParticipant.DisplayName,
                DeviceId = supportRequest.DevId,
                MellerexDeviceId = participant.Id,
                DeviceName = supportRequest.DevName
            };

            // 409 matches the Conflict code that routed the request here.
            await request.Connection.ReplyError(request.Message,
                participantBusyExceptionMessage,
                409);
        }
    }

    /// <summary>
    /// Handles a scenario where the support request is already closed.
    /// </summary>
    private static async Task SupportRequestAlreadyClosed(ConnectionMessage<SupportRequestAcceptRequest> request, SupportRequest supportRequest)
    {
        if (supportRequest != null)
        {
            // HasBeenResolved is true only when the request has both a room and a technician; for
            // example, a request with a technician but no room reports false.
            var supportRequestAlreadyClosedExceptionMessage = new SupportRequestAlreadyClosedExceptionMessage
            {
                SupportRequestId = supportRequest.Id,
                HasBeenResolved = supportRequest.RoomId != null && supportRequest.TechId != null
            };

            await request.Connection.ReplyError(request.Message,
                supportRequestAlreadyClosedExceptionMessage,
                (int)HttpStatusCode.Gone);
        }
    }

    /// <summary>
    /// Handles a scenario of other error.
    /// </summary>
    private static async Task OtherError(ConnectionMessage<SupportRequestAcceptRequest> request, SupportRequest supportRequest, HttpStatusCode code)
    {
        if (supportRequest != null)
        {
            // The generic error carries only the request id and device id, together with whatever
            // status code the service returned.
            var genericSupportRequestErrorMessage = new GenericSupportRequestErrorMessage
            {
                SupportRequestId = supportRequest.Id,
                DeviceId = supportRequest.DevId
            };

            await request.Connection.ReplyError(request.Message,
                genericSupportRequestErrorMessage,
                (int)code);
        }
    }

    #endregion Messages
}
