/*
 * Sends events and requests either through MediatR inside this process or, as JSON text, through
 * the inter-server client to other servers. PublishAsync does both: local handlers run first, and
 * the event is serialized and sent to peers only if they finish without throwing. Every method
 * catches all exceptions, logs them and returns false. Callers never see an exception from here,
 * and false means either a failure or a false result from the local handler or the remote client.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.PubSub.Contract.Requests;
using Dratavo.DorriRo.Chat.InterServerMessaging;

namespace Dratavo.Mellerex.Share.Services;

public class MessagingService : IMessagingService
{
    private readonly ILogger<MessagingService> _logger;
    private readonly IMediator _mediator;
    private readonly IInterMellerexMessageClient _interMellerexMessageClient;

    public MessagingService(ILogger<MessagingService> logger, IMediator mediator, IInterMellerexMessageClient interMellerexMessageClient)
    {
        _logger = logger;
        _mediator = mediator;
        _interMellerexMessageClient = interMellerexMessageClient;
    }

    /// <summary>
    /// Returns the remote send result, so true needs both steps to succeed; a false from the remote
    /// client cannot undo handlers that already ran locally.
    /// </summary>
    public async Task<bool> PublishAsync<TEvent>(TEvent message) where TEvent : BaseEvent
    {
        try
        {
            // Publish event in the local server
            await _mediator.Publish(message);

            // Publish same event to remote/other servers
            var serializedMessage = JsonSerializer.Serialize<BaseEvent>(message);
            return await _interMellerexMessageClient.SendServerEvent(serializedMessage);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred during publishing event");
            return false;
        }
    }

    public async Task<bool> PublishToLocalServerAsync<TEvent>(TEvent message) where TEvent : BaseEvent
    {
        try
        {
            await _mediator.Publish(message);
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred during publishing event to local server");
            return false;
        }
    }

    public async Task<bool> PublishToRemoteServersAsync<TEvent>(TEvent message) where TEvent : BaseEvent
    {
        try
        {
            // Serializing with BaseEvent as the declared type makes System.Text.Json write the
            // JsonDerivedType discriminator, which the receiver needs to rebuild the concrete
            // event; the same holds for BaseRequest in SendRequestToRemoteServerAsync.
            var serializedMessage = JsonSerializer.Serialize<BaseEvent>(message);
            return await _interMellerexMessageClient.SendServerEvent(serializedMessage);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred during publishing event to remote servers");
            return false;
        }
    }

    public async Task<bool> SendRequestToLocalServerAsync<TRequest>(TRequest message) where TRequest : BaseRequest
    {
        try
        {
            // Returns the single handler's bool; an exception from MediatR or from the handler
            // becomes false.
            return await _mediator.Send<bool>(message);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred during publishing request to local server");
            return false;
        }
    }

    public async Task<bool> SendRequestToRemoteServerAsync<TRequest>(TRequest message, SignalingServerType? serverType) where TRequest : BaseRequest
    {
        try
        {
            var serializedMessage = JsonSerializer.Serialize<BaseRequest>(message);
            return await _interMellerexMessageClient.SendServerRequest(serializedMessage, serverType);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred during publishing event to remote servers");
            return false;
        }
    }
}
