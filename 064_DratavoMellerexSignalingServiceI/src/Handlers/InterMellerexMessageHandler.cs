/*
 * Receives messages from other servers, passes them to local code and reports each outcome as an
 * HTTP-style status code. Signaling addressed by connection id goes through the message router.
 * Serialized events and requests are deserialized, flagged as remote and handed to the messaging
 * service for the local server. Each entry point records a trace event through InterServerEvents.
 */
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.PubSub.Contract.Requests;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.Chat.InterServerMessaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.DorriRo.Chat.InterServerMessaging.Tracing;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers;

/// <inheritdoc />
public class InterMellerexMessageHandler : IInterMellerexMessageHandler
{
    public readonly IMessageRouter _messageRouter;
    private readonly IMessagingService _messagingService;

    /// <summary>
    ///     Constructor
    /// </summary>
    public InterMellerexMessageHandler(IMessageRouter messageRouter, IMessagingService messagingService)
    {
        _messageRouter = messageRouter;
        _messagingService = messagingService;
    }

    /// <inheritdoc />
    public async Task<InterMellerexSendRes> DeliverByParticipantId(Guid userId, string message)
    {
        // Only the trace event is recorded and the message is not routed, so after the 100 ms
        // delay the result is always 501.
        InterServerEvents.SignalingReceived(userId, null, message);
        await Task.Delay(100);

        return new InterMellerexSendRes
        {
            StatusCode = 501
        };
    }

    /// <inheritdoc />
    public async Task<InterMellerexSendRes> DeliverByConnectionId(Guid cid, string message)
    {
        try
        {
            InterServerEvents.SignalingReceived(null, cid, message);
            var nonReachableEps = await _messageRouter.HandleInterServerMessage(message);

            // A null or empty result from the router counts as full delivery and gives 200.
            // Otherwise the unreachable endpoint ids are returned with 501.
            if (nonReachableEps != null && nonReachableEps.Any())
                return new InterMellerexSendRes
                {
                    StatusCode = 501,
                    NonReachableEndpoints = nonReachableEps.ToList()
                };

            return new InterMellerexSendRes
            {
                StatusCode = 200
            };
        }
        catch (Exception ex)
        {
            // A failure in tracing or routing becomes 501, with the connection id itself listed as
            // unreachable, so the exception does not reach the caller.
            return new InterMellerexSendRes
            {
                StatusCode = 501,
                NonReachableEndpoints = new List<Guid> { cid }
            };
        }
    }

    /// <inheritdoc />
    public async Task HandleServerEvent(string message)
    {
        try
        {
            var baseEvent = JsonSerializer.Deserialize<BaseEvent>(message);
            InterServerEvents.ServerEventReceived(message);
            baseEvent.IsRemoteEvent = true;
            await _messagingService.PublishToLocalServerAsync(baseEvent);
        }
        catch (Exception ex)
        {
            // Unlike the request path, failures here propagate unchanged instead of becoming a
            // status code.
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<InterMellerexSendRes> HandleServerRequest(string message)
    {
        HttpStatusCode result;
        try
        {
            var baseRequest = JsonSerializer.Deserialize<BaseRequest>(message);
            InterServerEvents.ServerRequestReceived(message);
            // A connection check is answered with 200 here without being forwarded, so it only
            // shows that this server received and parsed the request.
            if (baseRequest is ConnectionCheckRequest)
            {
                result = HttpStatusCode.OK;
                
            }
            else
            {
                baseRequest.IsRemoteRequest = true;
                var status = await _messagingService.SendRequestToLocalServerAsync(baseRequest);
                // A true result maps to 200 and anything else to 501. Exceptions map to 503 in the
                // catch below, for example when the message is not valid JSON.
                result = status == true ? HttpStatusCode.OK : HttpStatusCode.NotImplemented;
            }
        }
        catch (Exception ex)
        {
            result = HttpStatusCode.ServiceUnavailable;
        }
        return new InterMellerexSendRes
        {
            StatusCode = (int)result
        };
    }
}
