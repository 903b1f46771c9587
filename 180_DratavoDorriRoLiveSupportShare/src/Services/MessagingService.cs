/*
 * Routes events and requests into the local MediatR pipeline, out to other servers through the
 * inter-server message client, or both. Events are serialized through the BaseEvent type and
 * requests through BaseRequest, so the polymorphic type attributes on those bases apply. Every
 * method catches any exception, logs it and returns false, so callers see failure only as a false
 * result and never as a thrown error.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;

namespace Dratavo.DorriRo.LiveSupport.Share.Services;

/// <inheritdoc />
public class MessagingService : IMessagingService
{
    private readonly ILogger<MessagingService> _logger;
    private readonly IMediator _mediator;
    private readonly InterServerMessaging.IInterMellerexMessageClient _interMellerexMessageClient;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="mediator"></param>
    /// <param name="interMellerexMessageClient"></param>
    public MessagingService(ILogger<MessagingService> logger, IMediator mediator, InterServerMessaging.IInterMellerexMessageClient interMellerexMessageClient)
    {
        _logger = logger;
        _mediator = mediator;
        _interMellerexMessageClient = interMellerexMessageClient;
    }

    /// <inheritdoc />
    public async Task<bool> PublishAsync<TEvent>(TEvent message)
        where TEvent : BaseEvent
    {
        try
        {
            // Local handlers run first; if one throws, the remote send below is skipped and the
            // method returns false.
            await _mediator.Publish(message);

            // The type argument is BaseEvent rather than TEvent, which is the declared type the
            // JsonDerivedType attributes are placed on.
            var messageContent = JsonHelper.Serialize<BaseEvent>(message);
            // The result is the client's own success flag, so true means local handlers finished
            // and the remote send reported success.
            return await _interMellerexMessageClient.SendServerEvent(messageContent);
        }
        catch(Exception e)
        {
            _logger.LogError(e, "An error occurred during publishing event");
            return false;
        }
    }
    
    public async Task<bool> PublishToLocalServerAsync<TEvent>(TEvent message)
        where TEvent : BaseEvent
    {
        try
        {
            // True only means every local handler completed without throwing.
            await _mediator.Publish(message);
            return true;
        }
        catch(Exception e)
        {
            _logger.LogError(e, "An error occurred during publishing event to local server");
            return false;
        }
    }
    
    public async Task<bool> PublishToRemoteServersAsync<TEvent>(TEvent message)
        where TEvent : BaseEvent
    {
        try
        {
            var messageContent = JsonHelper.Serialize<BaseEvent>(message);
            return await _interMellerexMessageClient.SendServerEvent(messageContent);
        }
        catch(Exception e)
        {
            _logger.LogError(e, "An error occurred during publishing event to remote servers");
            return false;
        }
    }

    public async Task<bool> SendRequestToLocalServerAsync<TRequest>(TRequest message)
        where TRequest : BaseRequest
    {
        try
        {
            // Returns the handler's own boolean; if no handler is registered MediatR throws, which
            // ends up as false here.
            return await _mediator.Send<bool>(message);
        }
        catch(Exception e)
        {
            _logger.LogError(e, "An error occurred during publishing request to local server");
            return false;
        }
    }
    
    public async Task<bool> SendRequestToRemoteServerAsync<TRequest>(TRequest message, SignalingServerType? serverType)
        where TRequest : BaseRequest
    {
        try
        {
            // A null serverType is passed through unchanged to the client.
            var messageContent = JsonHelper.Serialize<BaseRequest>(message);
            return await _interMellerexMessageClient.SendServerRequest(messageContent, serverType);
        }
        catch(Exception e)
        {
            _logger.LogError(e, "An error occurred during publishing event to remote servers");
            return false;
        }
    }
}
