/*
 * Receives messages forwarded from other server instances and passes them to local components.
 * Signaling payloads go to the message router, while server events and requests are deserialized,
 * marked as remote and handed to the messaging service. Delivery and request results come back as
 * an InterMellerexSendRes carrying an HTTP status code, sometimes with a list of unreachable
 * endpoints.
 */
using System.Net;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging.Tracing;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

public class InterMellerexMessageHandler(IMessageRouter messageRouter, IMessagingService messagingService)
    : IInterMellerexMessageHandler
{
    private readonly IMessageRouter _messageRouter = messageRouter;
    private readonly IMessagingService _messagingService = messagingService;

    /// <summary>
    /// Records the trace with the participant id and no connection id, waits 100 ms, then always
    /// answers NotImplemented whatever the message is.
    /// </summary>
    public async Task<InterMellerexSendRes> DeliverByParticipantId(Guid pid, string message)
    {
        InterServerEvents.SignalingReceived(pid, null, message);
        await Task.Delay(100);
        return new InterMellerexSendRes
        {
            StatusCode = (int)HttpStatusCode.NotImplemented
        };
    }

    public async Task<InterMellerexSendRes> DeliverByConnectionId(Guid cid, string message)
    {
        try
        {
            InterServerEvents.SignalingReceived(null, cid, message);
            var nonReachableEndpoints = await _messageRouter.HandleInterServerMessage(message);
            // Any unreachable endpoints returned by the router turn the result into NotImplemented
            // and are passed back as a list; null or an empty sequence counts as success.
            if (nonReachableEndpoints is not null && nonReachableEndpoints.Any())
            {
                return new InterMellerexSendRes
                {
                    StatusCode = (int)HttpStatusCode.NotImplemented,
                    NonReachableEndpoints = nonReachableEndpoints.ToList()
                };
            }
            return new InterMellerexSendRes
            {
                StatusCode = (int)HttpStatusCode.OK
            };
        }
        catch (Exception)
        {
            // An exception from tracing or routing is reported with the connection id itself as
            // the only unreachable endpoint.
            return new InterMellerexSendRes
            {
                StatusCode = (int)HttpStatusCode.NotImplemented,
                NonReachableEndpoints = [cid]
            };
        }
    }

    public async Task HandleServerEvent(string message)
    {
        try
        {
            BaseEvent baseEventRequest = JsonHelper.Deserialize<BaseEvent>(message);
            InterServerEvents.ServerEventReceived(message);
            // Errors from deserializing or publishing are rethrown to the caller unchanged.
            baseEventRequest.IsRemoteEvent = true;
            await _messagingService.PublishToLocalServerAsync(baseEventRequest);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<InterMellerexSendRes> HandleServerRequest(string message)
    {
        var status = HttpStatusCode.OK;
        try
        {
            BaseRequest request = JsonHelper.Deserialize<BaseRequest>(message);
            InterServerEvents.ServerRequestReceived(message);
            // A ConnectionCheckRequest is answered OK right after parsing and is never forwarded
            // locally.
            if (request is ConnectionCheckRequest)
            {
                return new InterMellerexSendRes()
                {
                    StatusCode = (int)status
                };
            }
            request.IsRemoteRequest=true;
            // The service's true result maps to OK and false maps to NotImplemented.
            status = ((await _messagingService.SendRequestToLocalServerAsync(request))) ?  HttpStatusCode.OK : HttpStatusCode.NotImplemented;
        }
        catch (Exception)
        {
            // Any failure, including a message that will not parse, yields ServiceUnavailable
            // instead of an exception.
            status = HttpStatusCode.ServiceUnavailable;
        }

        return new InterMellerexSendRes()
        {
            StatusCode = (int)status
        };
    }
}
