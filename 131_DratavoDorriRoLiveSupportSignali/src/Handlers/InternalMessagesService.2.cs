using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Dratavo.DorriRo.LiveSupport.Share.Collections;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Model.Extensions;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers
{
    /// <summary>
    /// Service which can be used for emitting and subscribing to new messages between microservices
    /// </summary>
    public class InternalMessagesService : IInternalMessagesService
    {
        /// <summary>
        /// Tracks which payload types have subscribers, so Emit can skip messages nobody listens
        /// for.
        /// </summary>
        private readonly BlockingHashSet<Type> onSubscribeTypes = new ();
        private readonly BlockingHashSet<string> onSubscribeNames = new ();
        private readonly Subject<ConnectionMessage> subject = new ();

        /// <summary>
        /// Emits an inter-service message when called from a particular microservice.
        /// </summary>
        /// <param name="request">A connection message.</param>
        /// <param name="type">The type of the unified message, which is useful for identifying the exact
        /// message type.</param>
        /// <returns>Whether it was emitted or not.</returns>
        public bool Emit(ConnectionMessage request, Type type)
        {
            // A message passes if its type or its message name has a subscriber; otherwise it is
            // not pushed to the subject and false is returned.
            if (onSubscribeTypes.Contains(type) || onSubscribeNames.Contains(request.Message.MessageName))
            {
                // Every subscriber receives every emitted message; each On filter then keeps only
                // its own type or name.
                subject.OnNext(request);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Emits an inter-service message.
        /// </summary>
        public bool Emit<T>(ConnectionMessage<T> message) where T : RequestBody =>
            this.Emit(message.ToEntity(), typeof(T));

        public IObservable<ConnectionMessage<T>> On<T>() where T : RequestBody
        {
            // Registration is never undone, so a type stays emit-able after its subscribers
            // dispose.
            onSubscribeTypes.Add(typeof(T));
            return subject.Where(msg => msg.Message is UnifiedMessage<T>).Select(conn => conn.ToGeneric<T>());
        }

        public IObservable<ConnectionMessage<ContentLessMessage>> On(string payloadName)
        {
            onSubscribeNames.Add(payloadName);
            // Matches only content-less messages with this exact, case-sensitive name; a payload
            // with the same name and a body is filtered out.
            return subject.Where(msg => msg.Message.MessageName == payloadName && msg.Message is UnifiedMessage<ContentLessMessage>)
                .Select(conn => conn.ToGeneric<ContentLessMessage>()!);
        }
    }
}
