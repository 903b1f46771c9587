/*
 * Declares routing of unified messages, both locally and between servers. Events and forwarded
 * events return one bool per result, and requests return the collected ConnectionMessage replies.
 */
using System.Reactive.Subjects;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface IMessageRouter
{   
    /// <summary>
    /// Because the property is a Subject, anyone holding it can subscribe to messages and can also
    /// push messages in.
    /// </summary>
    Subject<ConnectionMessage> MessageSource { get; }
    Task SendEventLocally<T>(UnifiedMessage<T> message) where T : RequestBody;

    /// <summary>
    /// eventBody is passed apart from the message, so the forwarded body can differ from the one
    /// the message carries.
    /// </summary>
    Task<IEnumerable<bool>> ForwardEvent<T>(UnifiedMessage<T> message, T eventBody)
        where T : RequestBody;

    Task<IEnumerable<bool>> SendCancelEvent<T>(UnifiedMessage<T> message)
        where T : RequestBody;

    Task<IEnumerable<bool>> SendEvent<T>(UnifiedMessage<T> message)
        where T : RequestBody;

    Task<IEnumerable<ConnectionMessage>> SendRequest<T>(UnifiedMessage<T> message)
        where T : RequestBody;

    Task<IEnumerable<ConnectionMessage>> ForwardRequest<T>(UnifiedMessage<T> message, T? body = default)
        where T : RequestBody;

    /// <summary>
    /// The streaming form of ForwardRequest, so each reply can be used before all replies have
    /// arrived.
    /// </summary>
    IAsyncEnumerable<ConnectionMessage> ForwardRequestAsync<T>(UnifiedMessage<T> message)
        where T : RequestBody;

    /// <summary>
    /// This takes the inter-server message as a raw string and parses it itself, returning Guids.
    /// </summary>
    Task<IEnumerable<Guid>> HandleInterServerMessage(string message);

    /// <summary>
    /// This is synchronous and returns nothing, so a caller gets no result back from local
    /// handling.
    /// </summary>
    void HandleLocalServerMessage(ISignalingConnection connection, IUnifiedMessage message);
}
