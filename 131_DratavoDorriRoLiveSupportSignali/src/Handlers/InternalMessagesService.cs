/*
 * Passes internal messages through one shared subject to subscribers who asked for them by request
 * body type or by message name. Subscribing records that type or name. Emit publishes only
 * messages whose type or name has been recorded and returns false otherwise.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dratavo.DorriRo.LiveSupport.Share.Collections;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Model.Extensions;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

/// <inheritdoc />
public class InternalMessagesService : IInternalMessagesService
{
    private readonly BlockingHashSet<Type> internalMessageTypes = new();

    private readonly BlockingHashSet<string> messageNames = new();

    private readonly Subject<ConnectionMessage> subject = new();

    /// <inheritdoc />
    /// <returns>
    /// whether message have been successfully emitted
    /// </returns>
    public bool Emit(ConnectionMessage request, Type type)
    {
        // Recorded types and names are never removed here, so after a first subscription, messages
        // of that kind keep being published even when no subscriber is active.
        if (internalMessageTypes.Contains(type) || messageNames.Contains(request.Message.MessageName))
        {
            // The subject does not replay, so a subscriber sees only messages emitted after it
            // subscribed.
            subject.OnNext(request);
            return true;
        }

        return false;
    }

    /// <inheritdoc />
    public bool Emit<T>(Common.Model.Generic.ConnectionMessage<T> message) where T : RequestBody
    {
        return Emit(message.ToEntity(), typeof(T));
    }

    /// <inheritdoc />
    public IObservable<Common.Model.Generic.ConnectionMessage<T>> On<T>() where T : RequestBody
    {
        internalMessageTypes.Add(typeof(T));
        return subject
            .Where(msg => msg.Message is UnifiedMessage<T>)
            .Select(conn => conn.ToGeneric<T>());
    }

    /// <inheritdoc />
    public IObservable<Common.Model.Generic.ConnectionMessage<ContentLessMessage>> On(string payloadName)
    {
        messageNames.Add(payloadName);
        // A name subscription also requires a content-less body, so a message with a matching name
        // that carries content is filtered out.
        return subject
            .Where(msg => msg.Message.MessageName == payloadName && msg.Message is UnifiedMessage<ContentLessMessage>)
            .Select(conn => conn.ToGeneric<ContentLessMessage>());
    }
}
