/*
 * Declares the router that delivers unified messages on this server and between servers. Event
 * sends return a sequence of bool, and request sends return the collected ConnectionMessage
 * replies or stream them through ForwardRequestAsync. Inter-server traffic arrives as a raw string
 * through HandleInterServerMessage, and local traffic arrives with its connection through
 * HandleLocalServerMessage.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface IMessageRouter
{
    /// <summary>
    /// An Rx Subject is both observer and observable, so any holder can call OnNext and push a
    /// message to every subscriber.
    /// </summary>
    Subject<ConnectionMessage> MessageSource { get; }
    Task SendEventLocally<T>(UnifiedMessage<T> message) where T : RequestBody;
    Task<IEnumerable<bool>> ForwardEvent<T>(UnifiedMessage<T> message, T eventBody) where T : RequestBody;
    Task<IEnumerable<bool>> SendCancelEvent<T>(UnifiedMessage<T> message) where T : RequestBody;
    Task<IEnumerable<bool>> SendEvent<T>(UnifiedMessage<T> message) where T : RequestBody;
    Task<IEnumerable<ConnectionMessage>> SendRequest<T>(UnifiedMessage<T> message) where T : RequestBody;
    Task<IEnumerable<ConnectionMessage>> ForwardRequest<T>(UnifiedMessage<T> message, T body = default)
        where T : RequestBody;

    IAsyncEnumerable<ConnectionMessage> ForwardRequestAsync<T>(UnifiedMessage<T> message) where T : RequestBody;
    /// <summary>
    /// Takes the message as an unparsed string and returns a sequence of Guids.
    /// </summary>
    Task<IEnumerable<Guid>> HandleInterServerMessage(string message);

    void HandleLocalServerMessage(ISignalingConnection connection, IUnifiedMessage message);
}
